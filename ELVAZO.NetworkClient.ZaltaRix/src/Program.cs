using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ELVAZO.NetworkClient.ZaltaRix
{
    class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string pluginpath = Path.Combine(basePath, args[0]);
                Assembly ElvazoPlugin = Assembly.LoadFile(pluginpath);
                Type ElvazoPluginType = ElvazoPlugin.GetTypes().FirstOrDefault(t => t.GetMethod("Main", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) != null);
                MethodInfo ElvazoPluginMain = ElvazoPluginType.GetMethod("Main", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

                object exitcode = ElvazoPluginMain.Invoke(ElvazoPluginType, new object[] { args.Skip(1).ToArray() });

                if (exitcode is int)
                {
                    return (int)exitcode;
                }
            }
            else
            {
                MessageBox.Show("Dieses Programm kann nicht direkt gestartet werden.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return 0;
        }
    }
}
