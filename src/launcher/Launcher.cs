/*
 * Launches a PowerShell script kept in a windows subfolder beside the executable, with a hidden
 * window. If the script is missing or the start throws, it shows a message box and exits with 1.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

internal class Launcher
{
    [STAThread]
    private static int Main(string[] args)
    {
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        var script = Path.Combine(baseDir, "windows", "LAUNCH_APP.ps1");
        if (!File.Exists(script)) { MessageBox.Show("ZIP을 모두 압축 해제한 뒤 실행하세요. 내 백업.exe와 windows 폴더가 함께 있어야 합니다.", "내 백업"); return 1; }
        // Exactly one --check-package argument exits 0 once the script is confirmed present,
        // without launching it.
        if (args.Length == 1 && args[0] == "--check-package") return 0;
        try
        {
            var powershell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell", "v1.0", "powershell.exe");
            // The quotes around the script path keep a base directory containing spaces as one
            // argument.
            var psi = new ProcessStartInfo(powershell, "-NoProfile -STA -ExecutionPolicy Bypass -File \"" + script + "\"");
            psi.WorkingDirectory = baseDir;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            // The process is not awaited, so 0 means PowerShell started, not that the script
            // succeeded.
            Process.Start(psi);
            return 0;
        }
        catch (Exception ex) { MessageBox.Show("실행하지 못했습니다: " + ex.Message, "내 백업"); return 1; }
    }
}
