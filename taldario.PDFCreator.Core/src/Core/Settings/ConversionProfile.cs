/*
 * Holds the settings of one conversion profile in small section objects and moves them to and from
 * a flat Data object under a path prefix. ReadValues and StoreValues use the same keys, escaping
 * strings on store and unescaping them on read, so a stored profile reads back as it was. Copy
 * makes a copy whose sections are separate objects, and Equals compares two profiles by the text
 * ToString builds from StoreValues.
 */
using System.Text;
using taldario.DataStorage;

namespace taldario.PDFCreator.Core.Settings
{
    /// <summary>
    /// How a job is converted and where the PDF is saved. Values are stored under the path, e.g.
    /// "AutoSave\TargetDirectory".
    /// </summary>
    public class ConversionProfile
    {
        public ConversionProfile()
        {
            AutoSave = new AutoSave();
            EmailClient = new EmailClient();
            EmailSmtp = new EmailSmtp();
            Ftp = new Ftp();
            PdfSettings = new PdfSettings();
            // The default template is the single token <Title>, in the <Name> form that
            // TokenReplacer fills in.
            FileNameTemplate = "<Title>";
        }

        public AutoSave AutoSave { get; set; }
        public EmailClient EmailClient { get; set; }
        public EmailSmtp EmailSmtp { get; set; }
        public Ftp Ftp { get; set; }
        public PdfSettings PdfSettings { get; set; }
        public string FileNameTemplate { get; set; }
        public bool OpenViewer { get; set; }
        public bool OpenWithPdfArchitect { get; set; }

        /// <summary>
        /// Each value that is missing or unreadable keeps its default.
        /// </summary>
        public void ReadValues(Data data, string path)
        {
            // The path is joined to the names directly, so it must be empty or end with a
            // backslash, as in "Profiles\0\". Each read passes the current value as its default,
            // so a key missing from data leaves the value this object already had.
            AutoSave.Enabled = ReadBool(data, path + "AutoSave\\Enabled", AutoSave.Enabled);
            AutoSave.EnsureUniqueFilenames = ReadBool(data, path + "AutoSave\\EnsureUniqueFilenames", AutoSave.EnsureUniqueFilenames);
            AutoSave.TargetDirectory = ReadString(data, path + "AutoSave\\TargetDirectory", AutoSave.TargetDirectory);
            EmailClient.Enabled = ReadBool(data, path + "EmailClient\\Enabled", EmailClient.Enabled);
            EmailSmtp.Password = ReadString(data, path + "EmailSmtp\\Password", EmailSmtp.Password);
            Ftp.Password = ReadString(data, path + "Ftp\\Password", Ftp.Password);
            PdfSettings.Security.OwnerPassword = ReadString(data, path + "PdfSettings\\Security\\OwnerPassword", PdfSettings.Security.OwnerPassword);
            PdfSettings.Security.UserPassword = ReadString(data, path + "PdfSettings\\Security\\UserPassword", PdfSettings.Security.UserPassword);
            PdfSettings.Signature.SignaturePassword = ReadString(data, path + "PdfSettings\\Signature\\SignaturePassword", PdfSettings.Signature.SignaturePassword);
            FileNameTemplate = ReadString(data, path + "FileNameTemplate", FileNameTemplate);
            OpenViewer = ReadBool(data, path + "OpenViewer", OpenViewer);
            OpenWithPdfArchitect = ReadBool(data, path + "OpenWithPdfArchitect", OpenWithPdfArchitect);
        }

        public void StoreValues(Data data, string path)
        {
            data.SetValue(path + "AutoSave\\Enabled", AutoSave.Enabled.ToString());
            data.SetValue(path + "AutoSave\\EnsureUniqueFilenames", AutoSave.EnsureUniqueFilenames.ToString());
            // Strings are escaped so backslashes and line breaks survive as a one-line INI or
            // registry value, and EscapeString turns null into an empty string.
            data.SetValue(path + "AutoSave\\TargetDirectory", Data.EscapeString(AutoSave.TargetDirectory));
            data.SetValue(path + "EmailClient\\Enabled", EmailClient.Enabled.ToString());
            data.SetValue(path + "EmailSmtp\\Password", Data.EscapeString(EmailSmtp.Password));
            data.SetValue(path + "Ftp\\Password", Data.EscapeString(Ftp.Password));
            data.SetValue(path + "PdfSettings\\Security\\OwnerPassword", Data.EscapeString(PdfSettings.Security.OwnerPassword));
            data.SetValue(path + "PdfSettings\\Security\\UserPassword", Data.EscapeString(PdfSettings.Security.UserPassword));
            data.SetValue(path + "PdfSettings\\Signature\\SignaturePassword", Data.EscapeString(PdfSettings.Signature.SignaturePassword));
            data.SetValue(path + "FileNameTemplate", Data.EscapeString(FileNameTemplate));
            data.SetValue(path + "OpenViewer", OpenViewer.ToString());
            data.SetValue(path + "OpenWithPdfArchitect", OpenWithPdfArchitect.ToString());
        }

        public ConversionProfile Copy()
        {
            // MemberwiseClone copies the string and bool properties and the section references;
            // those references are then replaced, so changing copy.AutoSave.Enabled leaves this
            // profile unchanged.
            var copy = (ConversionProfile)MemberwiseClone();
            copy.AutoSave = (AutoSave)AutoSave.Copy();
            copy.EmailClient = (EmailClient)EmailClient.Copy();
            copy.EmailSmtp = (EmailSmtp)EmailSmtp.Copy();
            copy.Ftp = (Ftp)Ftp.Copy();
            // PdfSettings is not a ProfileSection, so it has its own copy method that clones
            // Security and Signature.
            copy.PdfSettings = PdfSettings.CopyPdfSettings();
            return copy;
        }

        /// <summary>
        /// Two profiles are equal when all their values are; ToString lists every value.
        /// </summary>
        public override bool Equals(object o)
        {
            // Profiles are equal when their stored texts match, so a null and an empty password
            // count as equal, since both escape to an empty string.
            return o is ConversionProfile && ToString() == o.ToString();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // A fresh Data sorts its keys ignoring case, so any two profiles list their values in
            // the same order and the text comparison in Equals is stable.
            var data = Data.CreateDataStorage();
            StoreValues(data, "");
            foreach (var entry in data.Values)
                sb.AppendLine(entry.Key + "=" + entry.Value);
            return sb.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// bool.Parse takes "True" or "false" in any case, matching what bool.ToString writes in
        /// StoreValues. A missing key throws KeyNotFoundException from Data.GetValue and text such
        /// as "yes" throws FormatException; both give the default.
        /// </summary>
        private static bool ReadBool(Data data, string key, bool defaultValue)
        {
            try { return bool.Parse(data.GetValue(key)); }
            catch { return defaultValue; }
        }

        private static string ReadString(Data data, string key, string defaultValue)
        {
            // A missing key throws and gives the default, while any stored text, even an empty
            // one, replaces it after unescaping: stored C:\\Out becomes C:\Out.
            try { return Data.UnescapeString(data.GetValue(key)); }
            catch { return defaultValue; }
        }
    }

    public abstract class ProfileSection
    {
        public ProfileSection Copy()
        {
            // A shallow clone is a full copy for the sections here, since they hold only bools and
            // strings.
            return (ProfileSection)MemberwiseClone();
        }
    }

    public class AutoSave : ProfileSection
    {
        public AutoSave()
        {
            // An empty target directory while AutoSave is enabled is what ProfileChecker reports
            // as error 21100.
            TargetDirectory = "";
        }

        public bool Enabled { get; set; }
        public bool EnsureUniqueFilenames { get; set; }
        public string TargetDirectory { get; set; }
    }

    public class EmailClient : ProfileSection
    {
        public bool Enabled { get; set; }
    }

    public class EmailSmtp : ProfileSection
    {
        public string Password { get; set; } = "";
    }

    public class Ftp : ProfileSection
    {
        public string Password { get; set; } = "";
    }

    public class Security : ProfileSection
    {
        public string OwnerPassword { get; set; } = "";
        public string UserPassword { get; set; } = "";
    }

    public class Signature : ProfileSection
    {
        public string SignaturePassword { get; set; } = "";
    }

    public class PdfSettings
    {
        public Security Security { get; set; } = new Security();
        public Signature Signature { get; set; } = new Signature();

        public PdfSettings CopyPdfSettings()
        {
            // Builds a new object instead of cloning this one, so the copy never shares Security
            // or Signature with the original.
            return new PdfSettings { Security = (Security)Security.Copy(), Signature = (Signature)Signature.Copy() };
        }
    }
}
