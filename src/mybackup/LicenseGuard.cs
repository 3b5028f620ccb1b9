/*
 * Checks a signed license claim. Verify first checks an RSA SHA-256 signature over the raw payload
 * bytes against an embedded public key. It then parses those bytes as JSON and compares the fields
 * with the caller's challenge, account, device, kind and time. A failed check throws
 * InvalidOperationException, and a valid claim returns the JSON text.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

public static class MyBackupLicenseGuard
{
    static byte[] Decode(string value)
    {
        // Converts base64url to standard base64 and pads it to a multiple of four; for example,
        // length 6 gives (6+3)/4*4 = 8, so two '=' are added.
        value = value.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(value.PadRight((value.Length + 3) / 4 * 4, '='));
    }

    public static string Verify(string payload, string signature, string challenge, string account, string device, string kind, long now)
    {
        // The payload is plain base64, and these same bytes are both verified and parsed.
        byte[] source = Convert.FromBase64String(payload);
        RSAParameters parameters = new RSAParameters
        {
            Modulus = Decode("vLlm0-Lo9ahIjijx21IxWCi2_wnVhPqGBXl1dfPcmo-I1nRhKzlKsuJJXQojHWhR0cMwCwlajz4Pz2lbgYn6qVJRDEGMsEhCHYwwbzK0udlLCLCK_V-jGxBxELhglzOUu3-BSSNtUEwDMcfQyq3uYpvm8KOlwjWAh4-Wj0GmnklBsT56ukg_IckGjeVmZtJ_3htEvOQ_xw8yk6bWtu83HdD-UkCdQuWuB1fX9QItj1GVX7VfOupZMILJSarwYM9r1v8yf6kIIqm6xHcsfHA5kN4RK8FrT7XDqy-_VhAdijglGCyDU4XJs5Une-YonJ7DySsbdmFu2yxQA2o3uk0E-GsWbXx7mAnddlofdVPctyANn4Pv2NL19r6mXJOjlvrvjGkaFXCYmc4EjZI33uPr2dz-Nut0o3rcY6f46gjANcYr30m6TOUYpg-QN3TdxDC2rW2Zxq7_9OodF6Q-PorbYDXLbRl1ThBZcvAH1lcB9qvyBcxZNe1qS7EivwSKfU3D"),
            Exponent = Decode("AQAB")
        };
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
        {
            rsa.ImportParameters(parameters);
            if (!rsa.VerifyData(source, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signature)))
                throw new InvalidOperationException("이용 권한 서명을 확인할 수 없습니다.");
        }

        // The field indexers throw KeyNotFoundException if a required field is absent.
        Dictionary<string, object> claim = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(source));
        if (Convert.ToInt32(claim["schema"]) != 1 || (string)claim["audience"] != "mybackup" ||
            (string)claim["challenge"] != challenge || (string)claim["account_id"] != account || (string)claim["device_id"] != device || (string)claim["kind"] != kind)
            throw new InvalidOperationException("이용 권한의 계정·기기 정보가 일치하지 않습니다.");
        long issued = Convert.ToInt64(claim["issued_at"]);
        long expires = Convert.ToInt64(claim["expires_at"]);
        // The claim may last at most 120 units, may be issued up to 30 units after now, and must
        // not have expired.
        if (expires <= issued || expires - issued > 120 || issued > now + 30 || expires <= now)
            throw new InvalidOperationException("이용 권한 확인 시간이 만료되었습니다. PC 시간을 확인하세요.");
        string phase = (string)claim["phase"];
        // Only these phases allow backups, and every valid claim must allow restore.
        bool writeAllowed = phase == "active" || phase == "subscribed";
        if (!(claim["can_backup"] is bool && (bool)claim["can_backup"] == writeAllowed && claim["can_restore"] is bool && (bool)claim["can_restore"]))
            throw new InvalidOperationException("이용 권한 형식이 잘못되었습니다.");
        object free;
        bool launchFree = claim.TryGetValue("launch_free", out free) && free is bool && (bool)free;
        // A launch-free claim requires the active phase and a null trial_expires.
        if (launchFree && (phase != "active" || claim["trial_expires"] != null))
            throw new InvalidOperationException("무료 이용 권한 형식이 잘못되었습니다.");
        // The deadline is trial_expires when active and paid_until when subscribed.
        if (writeAllowed && !launchFree && Convert.ToInt64(claim[phase == "active" ? "trial_expires" : "paid_until"]) <= now)
            throw new InvalidOperationException("이용 기간이 종료되었습니다.");
        return Encoding.UTF8.GetString(source);
    }
}
