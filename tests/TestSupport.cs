using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace thevault2Ex.Tests
{
    /// <summary>
    /// A fresh working folder holding strings.xml (or not), with the program's registry key
    /// cleared, so that the program starts in it as on a new machine.
    /// </summary>
    public sealed class Workspace : IDisposable
    {
        public static readonly string Strings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "strings.xml");
        public readonly string Dir;
        private readonly string oldDir = Environment.CurrentDirectory;
        private readonly List<thevault2> apps = new List<thevault2>();

        public Workspace(bool withStrings = true)
        {
            Dir = Path.Combine(Path.GetTempPath(), "vault-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            if (withStrings)
                File.Copy(Strings, Path.Combine(Dir, "strings.xml"));
            Environment.CurrentDirectory = Dir;
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\WELVEVEL\The Vault2 PE", false);
        }

        public string HomeDir { get { return Path.Combine(Dir, Environment.UserDomainName, Environment.UserName); } }
        public string DatFile { get { return Path.Combine(HomeDir, "thevault2profile.dat"); } }

        /// <summary>Starts the program's main form here and shows it.</summary>
        public thevault2 Start()
        {
            thevault2 app = new thevault2();
            app.Show();
            Application.DoEvents();
            apps.Add(app);
            return app;
        }

        /// <summary>A wpp profile file made with the stand-in that issues them.</summary>
        public string MakeWppProfile()
        {
            string file = Path.Combine(Dir, "webpasspro.dat");
            Assert.Equal(0, WppProfileMaker.Program.Main(new[] { file }));
            return file;
        }

        /// <summary>Configures the vault with a fresh profile and PIN 1234 through the configure screen.</summary>
        public thevault2 Configure()
        {
            thevault2 app = Start();
            Ui.Text(app, "wppfile", MakeWppProfile());
            Ui.Text(app, "pin", "1234");
            Ui.Text(app, "rPin", "1234");
            using (new Answer(DialogResult.Yes))
                Ui.Call(app, "processCfgClick");
            return app;
        }

        public void Dispose()
        {
            // The folder stays: the program's watchers would act on its deletion.
            foreach (thevault2 app in apps)
                Ui.Call(app, "killThreads");
            Environment.CurrentDirectory = oldDir;
        }
    }

    /// <summary>Reaches the program's private members, as its own event handlers do.</summary>
    public static class Ui
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static object Call(object o, string name, params object[] args)
        {
            foreach (MethodInfo m in o.GetType().GetMethods(All))
                if (m.Name == name && m.GetParameters().Length == args.Length)
                    try { return m.Invoke(o, args); }
                    catch (TargetInvocationException e) { throw e.InnerException; }
            throw new MissingMethodException(name);
        }

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, All).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, All).SetValue(o, value);
        }

        /// <summary>Lets the form handle what its watchers and threads sent it, as its message loop does.</summary>
        public static void Pump(int milliseconds = 300)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public static void Text(object o, string control, string text)
        {
            Get<Control>(o, control).Text = text;
        }
    }

    /// <summary>
    /// Answers every message box shown while it lives with the given button, as a user would,
    /// and keeps their texts.
    /// </summary>
    public sealed class Answer : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly Timer timer = new Timer { Interval = 50 };

        public Answer(DialogResult button)
        {
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name != "MessageBoxForm" || !seen.Add(f))
                        continue;
                    Texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                    f.DialogResult = button;
                    f.Close();
                    return;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
