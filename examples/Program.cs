// Example host: does the point-of-sale program's part. Usage: Host.exe <ip> <port> [test]
using System;
using System.Threading;
using System.Windows.Forms;
using BrineNo;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var webMod = new WebMod();
        bool started = webMod.Start(args[0], int.Parse(args[1]), args.Length > 2 && args[2] == "test");
        Console.WriteLine(started ? "started" : "not started");

        // Enter or the end of input stops the module, on the thread that started it.
        var ui = SynchronizationContext.Current;
        new Thread(() =>
        {
            Console.ReadLine();
            ui.Post(state => { webMod.Stop(); Application.ExitThread(); }, null);
        }) { IsBackground = true }.Start();

        Application.Run();
    }
}
