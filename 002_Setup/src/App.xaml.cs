/*
 * At startup, registers a resolver that supplies assemblies the runtime cannot find, loading them
 * from DLLs embedded as manifest resources of this assembly. Each request is mapped to a resource
 * name, read into memory and loaded from the bytes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Setup
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                // The resource name is the entry-point type's namespace, then "Dll", then the
                // requested simple name: namespace Setup and request "Foo, Culture=neutral" give
                // "Setup.Dll.Foo.dll".
                string strResourceName = string.Format("{0}.Dll.{1}.dll", entryAssembly.EntryPoint.DeclaringType.Namespace, new AssemblyName(args.Name).Name);
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                byte[] rawAssembly;

                try
                {
                    using (Stream fileStream = executingAssembly.GetManifestResourceStream(strResourceName))
                    {
                        // With no such resource, null lets the runtime report its normal load
                        // failure.
                        if (fileStream == null)
                            return null;

                        rawAssembly = new byte[fileStream.Length];
                        fileStream.Read(rawAssembly, 0, rawAssembly.Length);
                    }

                    return Assembly.Load(rawAssembly);
                }
                catch (Exception ex)
                {
                    throw new FileLoadException("Cannot find embedded resource - " + strResourceName, ex);
                }
            };
        }
    }
}
