/*
 * Parses a CPE string into a display product name and version: Parse strips the prefix, splits the
 * colon fields, keeps application entries only, and Prettify cases each word of the
 * vendor-plus-product name. ToSoftwareName joins that name with any version. Decode turns
 * underscores into spaces before casing, so "red_hat" becomes two words. The two lookup tables are
 * read only by Prettify.
 */
namespace NorleRia.Helpers;

/// <summary>
/// Turns a formal CPE name into a human software label —
/// e.g. <c>cpe:/a:microsoft:iis:10.0</c> → "Microsoft IIS". Accepts the URI (<c>cpe:/</c>), 2.3
/// and informal <c>x-cpe:</c> forms; applications only.
/// </summary>
public static class CpeSoftware
{
    /// <summary>Vendor + product, de-underscored and title-cased ("red_hat"→"Red Hat"); null if unparseable.</summary>
    public static (string Product, string Version)? Parse(string? cpe)
    {
        if (string.IsNullOrWhiteSpace(cpe)) return null;
        string s = cpe.Trim();
        // Dropping "x-" leaves a plain "cpe:" string, so the informal form then goes through the
        // same prefix checks below.
        if (s.StartsWith("x-cpe:", StringComparison.OrdinalIgnoreCase)) s = s[2..];
        string body;
        if (s.StartsWith("cpe:/", StringComparison.OrdinalIgnoreCase)) body = s[5..];            // cpe:/a:...   (URI)
        else if (s.StartsWith("cpe:2.3:", StringComparison.OrdinalIgnoreCase)) body = s[8..];     // cpe:2.3:a:...
        else return null;

        // Example: "cpe:/a:red_hat:enterprise_linux:8" splits to
        // ["a","red_hat","enterprise_linux","8"] and ends as ("Red Hat Enterprise Linux", "8").
        string[] p = body.Split(':');
        if (p.Length < 3 || !p[0].Equals("a", StringComparison.OrdinalIgnoreCase)) return null;   // applications only
        string vendor = Decode(p[1]), product = Decode(p[2]), version = p.Length > 3 ? Decode(p[3]) : string.Empty;
        // "*" and "-" are the CPE any and not-applicable values. As a product they leave nothing
        // to name, and as a version they are cleared to empty.
        if (string.IsNullOrEmpty(product) || product is "*" or "-") return null;
        if (version is "*" or "-") version = string.Empty;
        // A vendor that matches the product is not repeated, so "openssl:openssl" yields just
        // "OpenSSL".
        string name = string.IsNullOrEmpty(vendor) || vendor.Equals(product, StringComparison.OrdinalIgnoreCase) ? product : vendor + " " + product;
        return (Prettify(name.Trim()), version);
    }

    private static readonly HashSet<string> Acronyms = new(StringComparer.OrdinalIgnoreCase)
    {
        "iis", "sql", "ie", "os", "http", "https", "ftp", "ftps", "ssh", "ssl", "tls", "dns", "php", "xml", "html", "css", "api",
        "sdk", "jre", "jdk", "vpn", "rdp", "smb", "nfs", "usb", "cpu", "gpu", "ui", "ip", "db", "ad", "ldap", "ntp", "snmp", "cli",
        "ssm", "aws", "gcp", "vm", "ca", "pki", "saml", "jwt", "uefi", "bios", "ietf",
    };

    private static readonly Dictionary<string, string> SpecialCase = new(StringComparer.OrdinalIgnoreCase)
    {
        [".net"] = ".NET", ["asp.net"] = "ASP.NET", ["x.509"] = "X.509", ["log4j"] = "Log4j", ["mcafee"] = "McAfee",
        ["jetbrains"] = "JetBrains", ["resharper"] = "ReSharper", ["epolicy"] = "ePolicy", ["openssl"] = "OpenSSL",
        ["openssh"] = "OpenSSH", ["powershell"] = "PowerShell", ["github"] = "GitHub", ["gitlab"] = "GitLab", ["mysql"] = "MySQL",
        ["postgresql"] = "PostgreSQL", ["mongodb"] = "MongoDB", ["nodejs"] = "Node.js", ["vmware"] = "VMware", ["7-zip"] = "7-Zip",
    };

    /// <summary>Title-case each word, keeping acronyms and known product spellings sharp.</summary>
    private static string Prettify(string s)
    {
        string[] words = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length; i++)
        {
            string w = words[i];
            // Known spellings win over the acronym set, and words containing digits are kept
            // exactly as given, so "log4j" becomes "Log4j" but "python3" stays lowercase.
            if (SpecialCase.TryGetValue(w, out string? fixedName)) words[i] = fixedName;
            else if (Acronyms.Contains(w)) words[i] = w.ToUpperInvariant();
            else if (w.Any(char.IsDigit)) words[i] = w;
            else words[i] = char.ToUpperInvariant(w[0]) + w[1..];
        }
        return string.Join(' ', words);
    }

    /// <summary>Software title (product plus version, if any) from a CPE; null if unparseable.</summary>
    public static string? ToSoftwareName(string? cpe)
    {
        var p = Parse(cpe);
        if (p is null) return null;
        var (product, version) = p.Value;
        return string.IsNullOrEmpty(version) ? product : product + " " + version;
    }

    private static string Decode(string token) => token.Replace('_', ' ').Trim();
}
