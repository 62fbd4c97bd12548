/*
 * Runs one dongle check from the command line. It parses a product family and an application
 * number, subscribes a handler that prints each result, and prints the immediate IsEnabled answer.
 * It then starts periodic checking and blocks until the first notification before closing.
 */
using Ixmebex.Security.DDS;
using System;
using System.Threading;
using WeltaVio;

namespace Example
{
    ////embeds SMS as a program would: dotnet run --project example -- eINSApps 1
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A wrong argument count exits with code 2 before any SMS is created.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example <eProductMapType> <application number>");
                return 2;
            }
            // Enum.Parse throws on a name outside eProductMapType, and int.Parse throws on a
            // non-numeric argument.
            eProductMapType eType = Enum.Parse<eProductMapType>(args[0]);
            int nApplication = int.Parse(args[1]);

            ManualResetEvent oNotified = new ManualResetEvent(false);
            SMS sms = new SMS(eType, nApplication);
            sms.SubscribeTo_SMSRaisedEvent(delegate (ProductInfo dProductInfo, bool bValid)
            {
                Console.WriteLine("notification: valid={0} {1}", bValid, dProductInfo.m_sErrMsg);
                oNotified.Set();
            });

            string sErrMsg;
            bool bEnabled = sms.IsEnabled(out sErrMsg);
            Console.WriteLine("IsEnabled: {0} {1}", bEnabled, sErrMsg);

            ////the first periodic check comes 10 s after construction
            sms.StartPeriodicDDSChecking();
            // This waits with no timeout, so the program ends only after the handler has fired
            // once.
            oNotified.WaitOne();
            sms.Close();
            return 0;
        }
    }
}
