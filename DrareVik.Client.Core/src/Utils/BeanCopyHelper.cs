/*
 * Copies property values between objects of possibly different types by matching public property
 * names through reflection. Copy builds a new target or fills a given one, overwriting every
 * matched property; PropertiesUpdate copies only non-null source values that differ from the
 * target's. A property whose set fails, such as a get-only one or a type mismatch, is skipped
 * silently, so a partial copy gives no error.
 */
using System.Linq;
using System.Reflection;

namespace DrareVik.Client.Core.Utils
{
    public static class BeanCopyHelper
    {
        public static TOut Copy<TIn, TOut>(TIn tIn)
        {

            // TOut needs a public parameterless constructor, and tIn must not be null because its
            // runtime type is read.
            TOut tOut = System.Activator.CreateInstance<TOut>();
            var tOutType = tOut.GetType();
            var tOutPropertys = tOutType.GetProperties();

            foreach (var itemOut in tOutPropertys)
            {
                // Matched by exact name on the source's runtime type, so names that differ only in
                // case do not match.
                var ItemIn = tIn.GetType().GetProperties().Where(i => i.Name == itemOut.Name).FirstOrDefault();

                if (ItemIn != null)
                {
                    try
                    {
                        itemOut.SetValue(tOut, ItemIn.GetValue(tIn));
                    }
                    catch
                    {
                    }
                }

            }

            return tOut;
        }


        public static void Copy<TIn, TOut>(TIn @in, ref TOut @out)
        {

            // A null target is replaced by a new instance through the ref parameter; an existing
            // target is overwritten in place.
            if (@out == null)
                @out = System.Activator.CreateInstance<TOut>();

            var tOutType = @out.GetType();
            var tOutPropertys = tOutType.GetProperties();

            foreach (var itemOut in tOutPropertys)
            {
                var ItemIn = @in.GetType().GetProperties().Where(i => i.Name == itemOut.Name).FirstOrDefault();
                if (ItemIn != null)
                {
                    try
                    {
                        itemOut.SetValue(@out, ItemIn.GetValue(@in));
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 非空属性更新
        /// </summary>
        public static void PropertiesUpdate<TIn, TOut>(TIn src, ref TOut dst)
        {
            if (src == null)
                return;
            if (dst == null)
                dst = System.Activator.CreateInstance<TOut>();

            var dstPropertys = dst.GetType().GetProperties();
            foreach (var dp in dstPropertys)
            {
                var sp = src.GetType().GetProperties().Where(p => p.Name == dp.Name).FirstOrDefault();
                var dstValue = dp.GetValue(dst);
                var srcValue = sp?.GetValue(src);

                // A null source value, or a name the source lacks, leaves the target as it is.
                // Value types never read as null, so they always count: src.Name null with
                // dst.Name "a" keeps "a", but src.Age 0 with dst.Age 5 sets dst.Age to 0.
                if (srcValue == null)
                {
                    continue;
                }

                if (sp != null && !Equals(dstValue, srcValue))
                {
                    try
                    {
                        dp.SetValue(dst, sp.GetValue(src));
                    }
                    catch
                    {
                    }
                }


            }
        }
    }
}
