/*
 * Copies two Python scripts from beside the executable into a per-user plugin folder under local
 * app data, then writes a startup script into the sibling startup folder that defines one macro
 * for each script. Main calls VerifyAndCopy for each file, builds the loader text with
 * GenerateLoaderContent, writes it, and prints one status line per step. The success message needs
 * only the launcher copy and the loader. Any exception is caught and its message printed, and the
 * console waits for a key either way.
 */
using System;
using System.IO;

namespace VR4LifeInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("=== VR4Life: Verificador de Instalação 2026 ===");
            try
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string max2026Path = Path.Combine(localAppData, @"Autodesk\3dsMax\2026 - 64bit\ENU");
                string startupPath = Path.Combine(max2026Path, @"scripts\startup");
                string scriptsPath = Path.Combine(max2026Path, @"scripts\VR4Life_Plugin");

                // VerifyAndCopy creates scriptsPath when it is absent, so the folder line below
                // shows OK even if both copies fail.
                bool launcherCopied = VerifyAndCopy("run_vr4life.py", scriptsPath);
                bool updaterCopied = VerifyAndCopy("vr4life_updater.py", scriptsPath);
                
                string loaderPath = Path.Combine(startupPath, "vr4life_force_loader.ms");
                // Uses the same scriptsPath the files were copied into, so the macros point at
                // those copies.
                string loaderContent = GenerateLoaderContent(scriptsPath);
                // WriteAllText does not create folders, and Max makes the startup folder only on its first start.
                Directory.CreateDirectory(startupPath);
                File.WriteAllText(loaderPath, loaderContent);
                bool startupOk = File.Exists(loaderPath);

                Console.WriteLine("\n--- Status da Instalação ---");
                Console.WriteLine("[Scripts Folder]: " + (Directory.Exists(scriptsPath) ? "OK" : "FALHA"));
                Console.WriteLine("[run_vr4life.py]: " + (launcherCopied ? "COPIADO" : "ERRO: Arquivo original não encontrado"));
                Console.WriteLine("[vr4life_updater.py]: " + (updaterCopied ? "COPIADO" : "ERRO: Arquivo original não encontrado"));
                Console.WriteLine("[Startup Loader]: " + (startupOk ? "OK" : "FALHA"));

                // A missing updater still gets its own error line but does not trigger the
                // incomplete-install warning.
                if (launcherCopied && startupOk)
                {
                    Console.WriteLine("\n>>> VERIFICAÇÃO CONCLUÍDA: Arquivos no lugar.");
                    Console.WriteLine("O 3ds Max deve carregar o menu no próximo boot.");
                }
                else
                {
                    Console.WriteLine("\n>>> ERRO: A instalação está incompleta. Verifique se os arquivos .py estão na mesma pasta deste .exe.");
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown, and status lines not yet reached are skipped.
                Console.WriteLine("\nERRO DURANTE VERIFICAÇÃO: " + ex.Message);
            }

            Console.WriteLine("\nPressione qualquer tecla para sair...");
            Console.ReadKey();
        }

        private static bool VerifyAndCopy(string fileName, string destFolder)
        {
            // CreateDirectory also creates any missing parent folders along the path.
            if (!Directory.Exists(destFolder)) Directory.CreateDirectory(destFolder);
            
            // The scripts are looked up beside the exe, whatever the working directory.
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (File.Exists(source))
            {
                string target = Path.Combine(destFolder, fileName);
                // Overwrite is on, so reruns replace earlier copies.
                File.Copy(source, target, true);
                // Returns true only when the copy exists at the target, and false when the source
                // is missing.
                return File.Exists(target);
            }
            return false;
        }

        private static string GenerateLoaderContent(string path)
        {
            // A backslash inside the generated double-quoted strings would start an escape
            // sequence, so C:\Users\x\...\VR4Life_Plugin becomes C:/Users/x/.../VR4Life_Plugin.
            string norm = path.Replace("\\", "/");
            // Doubled quotes in the verbatim string come out as single quote marks in the
            // generated script.
            return @"
macroScript VR4Life_Launcher 
category:""Lumen Forge Studio"" 
tooltip:""Abrir VR4Life""
(
    on execute do ( python.executeFile """ + norm + @"/run_vr4life.py"" )
)

macroScript VR4Life_Update 
category:""Lumen Forge Studio"" 
tooltip:""Atualizar VR4Life""
(
    on execute do ( python.executeFile """ + norm + @"/vr4life_updater.py"" )
)
";
        }
    }
}
