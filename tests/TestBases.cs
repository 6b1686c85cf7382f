using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// A test class with a folder of its own under the temp folder, removed after each test.
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string dir;

        protected TempFolderTests()
        {
            dir = Path.Combine(Path.GetTempPath(), GetType().Name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public virtual void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        protected string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }
    }

    /// <summary>
    /// A test class that shows controls in windows (invariant culture); the windows a test made are
    /// disposed after it, since Mono's finalizer cannot free their drawing buffers once the display is gone.
    /// </summary>
    public abstract class WindowTests : IDisposable
    {
        private readonly List<IDisposable> created = new List<IDisposable>();

        protected WindowTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // every window is drawn once more with what the test left in it
            foreach (Form form in created.OfType<Form>().Where(f => f.Visible))
            {
                form.Refresh();
            }
            created.Reverse();
            created.ForEach(c => c.Dispose());
        }

        protected T Track<T>(T control) where T : IDisposable
        {
            created.Add(control);
            return control;
        }

        /// <summary>
        /// Calls a (possibly non-public, possibly inherited) instance method by name and argument count.
        /// </summary>
        protected static object Call(object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                if (m != null)
                {
                    return m.Invoke(target, args);
                }
            }
            throw new MissingMethodException(method);
        }
    }
}
