// Stand-in for the SingleInstanceHelper package (ApplicationActivator), which is not served. Written from its only
// caller, App.OnStartup: the first start of the program goes on; a later start hands its arguments to the first one,
// which runs the callback on its own thread, and is told to end. A named mutex marks the first start, a named pipe
// carries the arguments.
using System.IO.Pipes;
using System.Reflection;

namespace SingleInstanceHelper
{
    public static class ApplicationActivator
    {
        private static Mutex _mutex;

        /// <summary>
        /// True for the first instance (it then listens for later ones); false once a later instance has handed its
        /// arguments over. An instance started while the first one is ending (a restart on log-out) waits a short
        /// time for it to end and then goes on as the first.
        /// </summary>
        public static bool LaunchOrReturn(Action<string[]> otherInstanceCallback, string[] args)
        {
            string name = $"{Assembly.GetEntryAssembly()?.GetName().Name}-{Environment.UserName}-SingleInstance";
            _mutex = new Mutex(true, name, out bool first);
            if (!first)
            {
                try
                {
                    first = _mutex.WaitOne(TimeSpan.FromSeconds(3));
                }
                catch (AbandonedMutexException)
                {
                    first = true;
                }
            }
            if (first)
            {
                Listen(name, otherInstanceCallback, SynchronizationContext.Current);
                return true;
            }
            try
            {
                using var pipe = new NamedPipeClientStream(".", name, PipeDirection.Out);
                pipe.Connect(3000);
                using var writer = new StreamWriter(pipe);
                foreach (var arg in args)
                    writer.WriteLine(arg);
            }
            catch (Exception ex) when (ex is TimeoutException or IOException)
            {
            }
            return false;
        }

        private static void Listen(string name, Action<string[]> callback, SynchronizationContext context)
        {
            var thread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using var pipe = new NamedPipeServerStream(name, PipeDirection.In, 1);
                        pipe.WaitForConnection();
                        using var reader = new StreamReader(pipe);
                        var args = new List<string>();
                        for (string line; (line = reader.ReadLine()) != null;)
                            args.Add(line);
                        if (context != null)
                            context.Post(_ => callback(args.ToArray()), null);
                        else
                            callback(args.ToArray());
                    }
                    catch (IOException)
                    {
                    }
                }
            }) { IsBackground = true, Name = "SingleInstanceHelper" };
            thread.Start();
        }
    }
}
