/*
 * These tests run the built launcher under mono and check its exit code and printed output. They
 * also check that the license verifier refuses a claim signed by a newly generated key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class JobTests
{
    static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

    // Runs the built launcher under mono from workDir; returns its exit code and what it and its children printed.
    static int RunLauncher(string workDir, string args, out string output)
    {
        // The executable path is quoted because its file name contains a space; the args are
        // appended unquoted.
        var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(BaseDir, "내 백업.exe") + "\" " + args);
        psi.WorkingDirectory = workDir;
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        using (var p = Process.Start(psi))
        {
            // Reading standard output to the end before WaitForExit keeps a full pipe buffer from
            // stalling the child.
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    [Fact]
    public void CheckPackageExitsZero()
    {
        string output;
        Assert.Equal(0, RunLauncher(BaseDir, "--check-package", out output));
        Assert.Equal("", output);
    }

    [Fact]
    public void StartHandsTheScriptToPowerShell()
    {
        string output;
        // The working directory is a stubs folder four levels above BaseDir, and the expected
        // output is the whole PowerShell command line naming the script under BaseDir.
        Assert.Equal(0, RunLauncher(Path.Combine(BaseDir, "..", "..", "..", "..", "stubs"), "", out output));
        Assert.Equal("powershell.exe -NoProfile -STA -ExecutionPolicy Bypass -File " + Path.Combine(BaseDir, "windows", "LAUNCH_APP.ps1"), output.Trim());
    }

    [Fact]
    public void ClaimSignedByAnotherKeyIsRefused()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Every claim field matches the Verify arguments and the times fall inside a valid window,
        // so only the signature can fail.
        byte[] payload = Encoding.UTF8.GetBytes("{\"schema\":1,\"audience\":\"mybackup\",\"challenge\":\"c\",\"account_id\":\"a\",\"device_id\":\"d\",\"kind\":\"k\"," +
            "\"issued_at\":" + now + ",\"expires_at\":" + (now + 60) + ",\"phase\":\"active\",\"can_backup\":true,\"can_restore\":true,\"trial_expires\":" + (now + 86400) + "}");
        using (var rsa = new RSACryptoServiceProvider(3072))
        {
            string signature = Convert.ToBase64String(rsa.SignData(payload, "SHA256"));
            var ex = Assert.Throws<InvalidOperationException>(() => MyBackupLicenseGuard.Verify(Convert.ToBase64String(payload), signature, "c", "a", "d", "k", now));
            // This is the message for a signature check failure.
            Assert.Equal("이용 권한 서명을 확인할 수 없습니다.", ex.Message);
        }
    }
}
