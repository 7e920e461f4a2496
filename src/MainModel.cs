/*
 * Holds the settings screen's state as bindable properties: SQL connection parts, firm and period
 * numbers, mail settings, an automatic-send switch and time, and a set of report on/off flags.
 * LoadConfig reads appsettings.json, splits the stored SQL connection string into its parts with
 * GetValue and fills the properties. SaveConfig re-reads the same file, writes the properties back
 * into the parsed tree and saves the whole tree, so keys it does not touch are kept. Both end by
 * setting a status text and a green brush. SqlPas and MailPassword raise no change notification,
 * so bound views are not told when they change.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;

namespace GunsonuRapor
{
    public class MainModel : INotifyPropertyChanged
    {
        private string _sqlServer;
        private string _sqlDatabase;
        private string _sqlUser;
        private string _sqlDurum;
        private Brush _sqlStatusColor;
        private string _firmaNo;
        private string _donemNo;

        private string _mailUser;
        private string _mailServer;
        private string _mailPort;
        private string _gonderilecekMail;

        private bool _otomatikGonderimAktif;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes a notification with no subscribers do nothing.
        /// </summary>
        private void Notify(string prop)
        {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(prop));
        }

        #region SQL
        /// <summary>
        /// Like the other notifying setters, this assigns and raises PropertyChanged every time,
        /// even when the new value equals the old one.
        /// </summary>
        public string SqlServer
        {
            get => _sqlServer;
            set
            {
                _sqlServer = value;
                Notify(nameof(SqlServer));
            }
        }

        public string SqlDatabase
        {
            get => _sqlDatabase;
            set
            {
                _sqlDatabase = value;
                Notify(nameof(SqlDatabase));
            }
        }

        public string SqlUser
        {
            get => _sqlUser;
            set
            {
                _sqlUser = value;
                Notify(nameof(SqlUser));
            }
        }

        /// <summary>
        /// No notification here, so a view bound to this property is not refreshed when LoadConfig
        /// sets it.
        /// </summary>
        public string SqlPas { get; set; }

        public string SqlDurum
        {
            get => _sqlDurum;
            set
            {
                _sqlDurum = value;
                Notify(nameof(SqlDurum));
            }
        }

        public Brush SqlStatusColor
        {
            get => _sqlStatusColor;
            set
            {
                _sqlStatusColor = value;
                Notify(nameof(SqlStatusColor));
            }
        }

        public string FirmaNo
        {
            get => _firmaNo;
            set
            {
                _firmaNo = value;
                Notify(nameof(FirmaNo));
            }
        }

        public string DonemNo
        {
            get => _donemNo;
            set
            {
                _donemNo = value;
                Notify(nameof(DonemNo));
            }
        }

        public string MailUser
        {
            get => _mailUser;
            set
            {
                _mailUser = value;
                Notify(nameof(MailUser));
            }
        }

        public string MailPassword { get; set; }
        public string MailServer
        {
            get => _mailServer;
            set
            {
                _mailServer = value;
                Notify(nameof(MailServer));
            }
        }

        public string MailPort
        {
            get => _mailPort;
            set
            {
                _mailPort = value;
                Notify(nameof(MailPort));
            }
        }

        public string GonderilecekMail
        {
            get => _gonderilecekMail;
            set
            {
                _gonderilecekMail = value;
                Notify(nameof(GonderilecekMail));
            }
        }

        /// <summary>
        /// All flags start true, so every report is selected until LoadConfig reads otherwise;
        /// LoadConfig also falls back to true for any missing key.
        /// </summary>
        private bool _raporFatura = true;
        private bool _raporMalzeme = true;
        private bool _raporCari = true;
        private bool _raporCekSenet = true;
        private bool _raporKasa = true;
        private bool _raporBanka = true;
        private bool _uretimRaporu = true;
        private bool _raporGenel = true;

        public bool RaporFatura { get => _raporFatura; set { _raporFatura = value; Notify(nameof(RaporFatura)); } }
        public bool RaporMalzeme { get => _raporMalzeme; set { _raporMalzeme = value; Notify(nameof(RaporMalzeme)); } }
        public bool RaporCari { get => _raporCari; set { _raporCari = value; Notify(nameof(RaporCari)); } }
        public bool RaporCekSenet { get => _raporCekSenet; set { _raporCekSenet = value; Notify(nameof(RaporCekSenet)); } }
        public bool RaporKasa { get => _raporKasa; set { _raporKasa = value; Notify(nameof(RaporKasa)); } }
        public bool RaporBanka { get => _raporBanka; set { _raporBanka = value; Notify(nameof(RaporBanka)); } }
        public bool UretimRaporu { get => _uretimRaporu; set { _uretimRaporu = value; Notify(nameof(UretimRaporu)); } }
        public bool RaporGenel { get => _raporGenel; set { _raporGenel = value; Notify(nameof(RaporGenel)); } }

        public bool OtomatikGonderimAktif
        {
            get => _otomatikGonderimAktif;
            set
            {
                _otomatikGonderimAktif = value;
                Notify(nameof(OtomatikGonderimAktif));
            }
        }

        /// <summary>
        /// Kept as plain text; nothing here checks that it is a valid time. LoadConfig uses the
        /// same "18:00" fallback when the key is absent.
        /// </summary>
        private string _gonderimSaati = "18:00";
        public string GonderimSaati
        {
            get => _gonderimSaati;
            set
            {
                _gonderimSaati = value;
                Notify(nameof(GonderimSaati));
            }
        }

        #endregion

        public void LoadConfig()
        {
            // The relative path resolves against the current working directory. A missing file or
            // invalid JSON throws before any property is assigned, so the model keeps its old
            // values.
            string json = File.ReadAllText("appsettings.json");

            JObject cfg = JObject.Parse(json);

            // If either section is missing, conn is empty and every GetValue call below returns
            // "".
            string conn =
                cfg["ConnectionStrings"]?["Sql"]?.ToString() ?? "";

            // For example, "Server=db1;Database=acc;User Id=sa;Password=x" gives SqlServer "db1",
            // SqlDatabase "acc", SqlUser "sa" and SqlPas "x".
            SqlServer = GetValue(conn, "Server");
            SqlDatabase = GetValue(conn, "Database");
            SqlUser = GetValue(conn, "User Id");
            SqlPas = GetValue(conn, "Password");

            // A missing key leaves the property null, not empty.
            FirmaNo =
                cfg["Firma"]?["FirmaNo"]?.ToString();

            DonemNo =
                cfg["Firma"]?["DonemNo"]?.ToString();

            MailUser = cfg["MailSettings"]?["EmailAddr"]?.ToString();
            MailServer = cfg["MailSettings"]?["MailSunucu"]?.ToString();
            MailPort = cfg["MailSettings"]?["Port"]?.ToString();
            MailPassword = cfg["MailSettings"]?["MailPassword"]?.ToString();
            GonderilecekMail = cfg["MailSettings"]?["GonderilecekMail"]?.ToString();

            // ZAMANLAMA
            OtomatikGonderimAktif =
                cfg["Zamanlama"]?["OtomatikGonderimAktif"]?.Value<bool>() ?? false;

            GonderimSaati =
                cfg["Zamanlama"]?["GonderimSaati"]?.ToString()
                ?? "18:00";

            // --- RAPOR SEÇENEKLERİ ---
            RaporFatura = cfg["RaporSecim"]?["Fatura"]?.Value<bool>() ?? true;
            RaporMalzeme = cfg["RaporSecim"]?["Malzeme"]?.Value<bool>() ?? true;
            RaporCari = cfg["RaporSecim"]?["Cari"]?.Value<bool>() ?? true;
            RaporCekSenet = cfg["RaporSecim"]?["CekSenet"]?.Value<bool>() ?? true;
            RaporKasa = cfg["RaporSecim"]?["Kasa"]?.Value<bool>() ?? true;
            RaporBanka = cfg["RaporSecim"]?["Banka"]?.Value<bool>() ?? true;
            UretimRaporu = cfg["RaporSecim"]?["UretimRaporu"]?.Value<bool>() ?? true;
            RaporGenel = cfg["RaporSecim"]?["Genel"]?.Value<bool>() ?? true;

            // Reached only if every read above succeeded; an earlier exception leaves the status
            // text and colour unchanged.
            SqlDurum = "Ayarlar Yüklendi";
            SqlStatusColor = Brushes.Green;
        }

        /// <summary>
        /// The file is parsed again instead of building a new object, so sections and keys not
        /// written below survive the save.
        /// </summary>
        public void SaveConfig()
        {
            string json = File.ReadAllText("appsettings.json");

            JObject cfg = JObject.Parse(json);

            // ConnectionStrings, Firma and MailSettings must already exist in the file, because
            // only Zamanlama and RaporSecim are created when absent. The string is rebuilt from
            // the four parts alone, always ending in TrustServerCertificate=True, so any other
            // settings in the old string are dropped.
            cfg["ConnectionStrings"]["Sql"] =
                "Server=" + SqlServer +
                ";Database=" + SqlDatabase +
                ";User Id=" + SqlUser +
                ";Password=" + SqlPas +
                ";TrustServerCertificate=True;";

            cfg["Firma"]["FirmaNo"] = FirmaNo;
            cfg["Firma"]["DonemNo"] = DonemNo;

            cfg["MailSettings"]["EmailAddr"] = MailUser;
            cfg["MailSettings"]["MailSunucu"] = MailServer;
            cfg["MailSettings"]["MailPassword"] = MailPassword;
            cfg["MailSettings"]["Port"] = MailPort;
            cfg["MailSettings"]["GonderilecekMail"] = GonderilecekMail;

            // Created on demand so the indexer assignments below have a parent object to write
            // into.
            if (cfg["Zamanlama"] == null)
                cfg["Zamanlama"] = new JObject();

            cfg["Zamanlama"]["OtomatikGonderimAktif"] = OtomatikGonderimAktif;
            cfg["Zamanlama"]["GonderimSaati"] = GonderimSaati;

            if (cfg["RaporSecim"] == null) cfg["RaporSecim"] = new JObject();
            cfg["RaporSecim"]["Fatura"] = RaporFatura;
            cfg["RaporSecim"]["Malzeme"] = RaporMalzeme;
            cfg["RaporSecim"]["Cari"] = RaporCari;
            cfg["RaporSecim"]["CekSenet"] = RaporCekSenet;
            cfg["RaporSecim"]["Kasa"] = RaporKasa;
            cfg["RaporSecim"]["Banka"] = RaporBanka;
            cfg["RaporSecim"]["UretimRaporu"] = UretimRaporu;
            cfg["RaporSecim"]["Genel"] = RaporGenel;

            // JToken.ToString() produces indented JSON, and the file is overwritten as a whole.
            File.WriteAllText(
                "appsettings.json",
                cfg.ToString());

            SqlDurum = "Ayarlar Kaydedildi";
            SqlStatusColor = Brushes.Green;
        }

        /// <summary>
        /// Splits the connection string on ';', trims each segment and returns the text after the
        /// first '=' of the first segment that starts with key, compared case-insensitively.
        /// Because it is a prefix test, "user id=sa" matches "User Id" and gives "sa", while
        /// "Password=a=b" gives "a=b". A value that itself contains ';' is cut at that point.
        /// Returns "" when no segment matches.
        /// </summary>
        private string GetValue(string conn, string key)
        {
            foreach (string p in conn.Split(';'))
            {
                string d = p.Trim();

                if (d.StartsWith(key,
                    StringComparison.OrdinalIgnoreCase))
                {
                    int i = d.IndexOf('=');

                    // A segment that starts with the key but has no '=' is skipped, and the search
                    // goes on to the next segment.
                    if (i >= 0)
                        return d.Substring(i + 1).Trim();
                }
            }

            return "";
        }
    }
}
