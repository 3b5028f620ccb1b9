using System;

internal class Program
{
    // VerifyLicense PAYLOAD SIGNATURE CHALLENGE ACCOUNT DEVICE KIND: prints the verified claim, or why it was refused.
    private static int Main(string[] args)
    {
        // Exit codes: 2 for a wrong argument count, 1 when Verify throws, 0 once the claim prints.
        if (args.Length != 6) { Console.WriteLine("사용법: VerifyLicense PAYLOAD SIGNATURE CHALLENGE ACCOUNT DEVICE KIND"); return 2; }
        try
        {
            Console.WriteLine(MyBackupLicenseGuard.Verify(args[0], args[1], args[2], args[3], args[4], args[5], DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            return 0;
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); return 1; }
    }
}
