using System;

namespace Flow.Tests.MineRia
{
    static class Domain
    {
        /// <summary>
        /// Runs fn in a fresh AppDomain (its own statics, channels and config file), with args as
        /// "arg0", "arg1"... in its data, and returns what fn stored there as "result".
        /// </summary>
        public static object Run(CrossAppDomainDelegate fn, string configFile, params object[] args)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
            if (configFile != null)
            {
                setup.ConfigurationFile = configFile;
            }
            AppDomain d = AppDomain.CreateDomain("mineria-" + Guid.NewGuid().ToString("N"), null, setup);
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    d.SetData("arg" + i, args[i]);
                }
                d.DoCallBack(fn);
                return d.GetData("result");
            }
            finally
            {
                AppDomain.Unload(d);
            }
        }

        public static object Arg(int i)
        {
            return AppDomain.CurrentDomain.GetData("arg" + i);
        }

        public static void Result(object value)
        {
            AppDomain.CurrentDomain.SetData("result", value);
        }
    }
}
