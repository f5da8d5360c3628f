/*
 * Runs the built installer end to end as a Mono child process and checks both its console report
 * and the files it leaves under a private HOME. Each test places Python scripts in a work folder,
 * copies the executable there, runs it through Run, and then inspects the report text, the copied
 * scripts and the startup loader file. The folder properties all derive from the per-instance home
 * field, so every path a test checks points into that test's own temporary tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VR4LifeInstaller.Tests
{
    // Each test runs a copy of the built Program.exe under Mono, with a fresh HOME and the scripts beside it.
    public class ProgramTests
    {
        /// <summary>
        /// Resolved from the test output folder by climbing four levels to reach the source
        /// project's Debug net48 build, so the main project must be built before these tests run.
        /// </summary>
        private static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../src/bin/Debug/net48/Program.exe"));

        private readonly string home = NewFolder();
        private readonly string workDir = NewFolder();

        // LocalApplicationData under Mono, with XDG_DATA_HOME removed.
        private string MaxFolder => Path.Combine(home, ".local/share/Autodesk/3dsMax/2026 - 64bit/ENU");
        private string ScriptsFolder => Path.Combine(MaxFolder, "scripts/VR4Life_Plugin");
        private string LoaderPath => Path.Combine(MaxFolder, "scripts/startup/vr4life_force_loader.ms");

        private static string NewFolder()
        {
            // The Guid "N" format gives 32 hex digits with no hyphens, so parallel or repeated
            // tests never share a folder.
            string path = Path.Combine(Path.GetTempPath(), "vr4life-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        // Stand-in for 3ds Max: the folder it makes on its first start.
        private void StartMaxOnce() => Directory.CreateDirectory(Path.Combine(MaxFolder, "scripts/startup"));

        private void WriteScript(string fileName, string content) => File.WriteAllText(Path.Combine(workDir, fileName), content);

        private (int exitCode, string output) Run()
        {
            string exe = Path.Combine(workDir, "Program.exe");
            // Overwrite is allowed because a test may call Run several times in the same work
            // folder.
            File.Copy(Exe, exe, true);
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                WorkingDirectory = workDir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // MONO_IOMAP lets Mono accept Windows-style separators and case-mismatched paths the
            // program may use.
            info.Environment["MONO_IOMAP"] = "all";
            info.Environment["HOME"] = home;
            // Without this, a value inherited from the test runner could send the install outside
            // the temporary HOME.
            info.Environment.Remove("XDG_DATA_HOME");
            using var process = Process.Start(info)!;
            // Closing input gives the program end-of-file, so its closing key prompt returns
            // instead of waiting forever.
            process.StandardInput.Close();
            // Output is drained before WaitForExit so a full pipe buffer cannot block the child
            // and hang the test.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void Install_CopiesScriptsAndWritesLoader()
        {
            StartMaxOnce();
            WriteScript("run_vr4life.py", "print('run')\n");
            WriteScript("vr4life_updater.py", "print('update')\n");

            var (_, output) = Run();

            Assert.Contains("[run_vr4life.py]: COPIADO", output);
            Assert.Contains("[vr4life_updater.py]: COPIADO", output);
            Assert.Contains("VERIFICAÇÃO CONCLUÍDA", output);
            Assert.Equal("print('run')\n", File.ReadAllText(Path.Combine(ScriptsFolder, "run_vr4life.py")));
            Assert.Equal("print('update')\n", File.ReadAllText(Path.Combine(ScriptsFolder, "vr4life_updater.py")));
            string loader = File.ReadAllText(LoaderPath);
            Assert.Contains("macroScript VR4Life_Launcher", loader);
            Assert.Contains("macroScript VR4Life_Update", loader);
            Assert.Contains("category:\"Lumen Forge Studio\"", loader);
            // The loader must embed the absolute scripts folder joined with a forward slash to
            // each file name.
            Assert.Contains("python.executeFile \"" + ScriptsFolder + "/run_vr4life.py\"", loader);
            Assert.Contains("python.executeFile \"" + ScriptsFolder + "/vr4life_updater.py\"", loader);

            // A rerun replaces the earlier copy.
            WriteScript("run_vr4life.py", "print('run 2')\n");
            // Only the launcher's content changed, so this shows existing copies are overwritten
            // rather than skipped.
            Run();
            Assert.Equal("print('run 2')\n", File.ReadAllText(Path.Combine(ScriptsFolder, "run_vr4life.py")));
        }

        [Fact]
        public void Verdict_OnlyLauncherAndLoaderDecide()
        {
            StartMaxOnce();
            WriteScript("run_vr4life.py", "print('run')\n");

            // With only the updater missing, its error is listed yet the install still counts as
            // complete.
            var (_, output) = Run();
            Assert.Contains("[vr4life_updater.py]: ERRO: Arquivo original não encontrado", output);
            Assert.Contains("VERIFICAÇÃO CONCLUÍDA", output);

            File.Delete(Path.Combine(workDir, "run_vr4life.py"));
            WriteScript("vr4life_updater.py", "print('update')\n");
            (_, output) = Run();
            Assert.Contains("[run_vr4life.py]: ERRO: Arquivo original não encontrado", output);
            // Losing the launcher turns the verdict into the incomplete-install error, which
            // replaces the success line.
            Assert.Contains(">>> ERRO: A instalação está incompleta", output);
            Assert.DoesNotContain("VERIFICAÇÃO CONCLUÍDA", output);
        }

        [Fact]
        public void StartupFolder_MadeWhenMissing_ErrorWhenBlocked()
        {
            // StartMaxOnce is not called, so the scripts/startup folder does not exist yet.
            WriteScript("run_vr4life.py", "print('run')\n");

            // Before Max's first start the startup folder is made for the loader.
            var (_, output) = Run();
            Assert.Contains("[Startup Loader]: OK", output);
            Assert.Contains("VERIFICAÇÃO CONCLUÍDA", output);
            Assert.True(File.Exists(LoaderPath));

            // A file where the folder belongs ends in the error report.
            Directory.Delete(Path.GetDirectoryName(LoaderPath)!, true);
            // A plain file at the startup folder's path makes creating that folder or the loader
            // fail.
            File.WriteAllText(Path.GetDirectoryName(LoaderPath)!, "");
            int exitCode;
            (exitCode, output) = Run();
            Assert.Contains("ERRO DURANTE VERIFICAÇÃO", output);
            // The failure aborts before the status section is printed, yet the key prompt still
            // appears and the exit code stays 0.
            Assert.DoesNotContain("Status da Instalação", output);
            Assert.Contains("Pressione qualquer tecla para sair...", output);
            Assert.Equal(0, exitCode);
        }
    }
}
