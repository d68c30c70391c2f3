using Prism.Ioc;

namespace DrareVik.Client.Core.Utils
{
    public class ServiceLocator
    {
        /// <summary>
        /// Stays null until SetServices is called, so GetService throws before that.
        /// </summary>
        public static IContainerProvider Services { get; private set; }

        /// <summary>
        /// 设置服务的方法
        /// </summary>
        /// <param name="services">表示一组用来控制 Ioc 容器创建实例的服务，提供Resolve方法用来获取服务</param>
        public static void SetServices(IContainerProvider services)
        {
            Services = services;
        }

        /// <summary>
        /// 获取服务的方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetService<T>() => Services.Resolve<T>();
    }
}
