/*
 * Checks that MainModel loads its settings from appsettings.json in the working directory and
 * writes them back there. Each test works in an empty temporary directory. Yukle writes a JSON
 * text and loads it, and Ayarlar flattens every setting into one array in a fixed order. The tests
 * cover the fallbacks used for absent sections, the parsing of the connection string, keys the
 * model does not know, and the status text and colour that are or are not set.
 */
using GunsonuRapor;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows.Media;
using Xunit;

namespace GunsonuRapor.Tests
{
    /// <summary>
    /// MainModel reads and writes appsettings.json in the working directory, so every test runs
    /// in a temporary directory of its own. The tests stay in this one class so that xunit does
    /// not run them in parallel while they change the working directory.
    /// </summary>
    public class MainModelTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory from
        /// before the switch, which Dispose goes back to.
        /// </summary>
        private readonly string _eskiDizin = Directory.GetCurrentDirectory();
        private readonly string _dizin =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public MainModelTests()
        {
            // From here on, the relative name "appsettings.json" in Yukle and in the tests
            // resolves inside this test's own directory.
            Directory.SetCurrentDirectory(_dizin);
        }

        public void Dispose()
        {
            // The original directory is restored before the delete, so the temporary one is no
            // longer the working directory when it is removed recursively.
            Directory.SetCurrentDirectory(_eskiDizin);
            Directory.Delete(_dizin, true);
        }

        /// <summary>
        /// The file must be written before LoadConfig runs, because LoadConfig reads it from disk.
        /// </summary>
        private static MainModel Yukle(string json)
        {
            File.WriteAllText("appsettings.json", json);
            var model = new MainModel();
            model.LoadConfig();
            return model;
        }

        [Fact]
        public void LoadConfig_ReadsEverySetting()
        {
            // Every report flag is false here, so a load that ignored RaporSecim and kept the
            // default true (see the fallback test) would fail. Port is a JSON number but is
            // expected back as the string "25".
            var model = Yukle(@"{
                ConnectionStrings: { Sql: 'Server=srv;Database=db;User Id=usr;Password=pw;TrustServerCertificate=True;' },
                Firma: { FirmaNo: '7', DonemNo: '3' },
                MailSettings: { EmailAddr: 'a@b.c', MailSunucu: 'smtp', Port: 25, MailPassword: 'mp', GonderilecekMail: 'd@e.f' },
                Zamanlama: { OtomatikGonderimAktif: true, GonderimSaati: '09:30' },
                RaporSecim: { Fatura: false, Malzeme: false, Cari: false, CekSenet: false,
                              Kasa: false, Banka: false, UretimRaporu: false, Genel: false }
            }");

            // The expected values follow the order of Ayarlar: 11 strings, the schedule pair, then
            // 8 report flags.
            Assert.Equal(new object[] { "srv", "db", "usr", "pw", "7", "3", "a@b.c", "smtp", "25", "mp", "d@e.f", true, "09:30",
                false, false, false, false, false, false, false, false }, Ayarlar(model));
            Assert.Equal("Ayarlar Yüklendi", model.SqlDurum);
            Assert.Same(Brushes.Green, model.SqlStatusColor);
        }

        [Fact]
        public void SaveConfig_WritesEditsBackAndKeepsOtherKeys()
        {
            // Starts from the appsettings.json copied next to the test binaries and adds a
            // "Logging" key that the model has no property for.
            var cfg = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            cfg["Logging"] = "kalsin";
            var model = Yukle(cfg.ToString());

            model.SqlServer = "srv2";
            model.SqlDatabase = "db2";
            model.SqlUser = "usr2";
            model.SqlPas = "pw2";
            model.FirmaNo = "12";
            model.DonemNo = "4";
            model.MailUser = "x@y.z";
            model.MailServer = "smtp2";
            model.MailPort = "465";
            model.MailPassword = "mp2";
            model.GonderilecekMail = "q@r.s";
            model.OtomatikGonderimAktif = true;
            model.GonderimSaati = "07:15";
            model.RaporFatura = model.RaporMalzeme = model.RaporCari = model.RaporCekSenet = false;
            model.RaporKasa = model.RaporBanka = model.UretimRaporu = model.RaporGenel = false;
            model.SaveConfig();

            Assert.Equal("Ayarlar Kaydedildi", model.SqlDurum);
            // A fresh instance reloads from disk, so the assertion checks what was saved and not
            // state held in memory.
            var yeni = new MainModel();
            yeni.LoadConfig();
            Assert.Equal(new object[] { "srv2", "db2", "usr2", "pw2", "12", "4", "x@y.z", "smtp2", "465", "mp2", "q@r.s", true, "07:15",
                false, false, false, false, false, false, false, false }, Ayarlar(yeni));
            Assert.Equal("kalsin", JObject.Parse(File.ReadAllText("appsettings.json"))["Logging"].ToString());
        }

        [Fact]
        public void LoadConfig_ParsesConnectionString()
        {
            // The parse trims spaces around keys and values, matches keys regardless of case, and
            // splits only at the first '=', so "a=b=c" survives. An absent User Id becomes "".
            var model = Yukle("{ ConnectionStrings: { Sql: ' server = srv ; DATABASE=db;Password=a=b=c' } }");

            Assert.Equal("srv", model.SqlServer);
            Assert.Equal("db", model.SqlDatabase);
            Assert.Equal("a=b=c", model.SqlPas);
            Assert.Equal("", model.SqlUser);
        }

        [Fact]
        public void LoadConfig_FallsBackForAbsentSections()
        {
            File.WriteAllText("appsettings.json", "{}");
            // Preset values show that LoadConfig overwrites them even when their section is
            // absent, rather than leaving them as they were.
            var model = new MainModel
            {
                FirmaNo = "1",
                MailUser = "a",
                OtomatikGonderimAktif = true,
                GonderimSaati = "09:00",
                RaporFatura = false,
                RaporGenel = false,
            };
            model.LoadConfig();

            Assert.Equal("", model.SqlServer);
            Assert.Null(model.FirmaNo);
            Assert.Null(model.MailUser);
            Assert.False(model.OtomatikGonderimAktif);
            Assert.Equal("18:00", model.GonderimSaati);
            // The slice from index 13 on picks out the eight report flags, which all fall back to
            // true.
            Assert.All(Ayarlar(model)[13..], r => Assert.True((bool)r));
        }

        [Fact]
        public void SaveConfig_CreatesMissingZamanlamaAndRaporSecim()
        {
            // Zamanlama and RaporSecim are absent, so SaveConfig has to create them. Fatura, never
            // set, is expected to be written as true.
            var model = Yukle("{ ConnectionStrings: { Sql: '' }, Firma: {}, MailSettings: {} }");
            model.GonderimSaati = "06:45";
            model.RaporKasa = false;
            model.SaveConfig();

            var cfg = JObject.Parse(File.ReadAllText("appsettings.json"));
            Assert.Equal("06:45", cfg["Zamanlama"]["GonderimSaati"].ToString());
            Assert.False(cfg["Zamanlama"]["OtomatikGonderimAktif"].Value<bool>());
            Assert.False(cfg["RaporSecim"]["Kasa"].Value<bool>());
            Assert.True(cfg["RaporSecim"]["Fatura"].Value<bool>());
        }

        [Fact]
        public void LoadConfig_ThrowsOnMissingFileWithoutStatus()
        {
            // The temporary directory is empty, so there is no file. The status stays null because
            // the exception is thrown before any status is set.
            var model = new MainModel();

            Assert.Throws<FileNotFoundException>(() => model.LoadConfig());
            Assert.Null(model.SqlDurum);
            Assert.Null(model.SqlStatusColor);
        }

        private static object[] Ayarlar(MainModel m) => new object[]
        {
            m.SqlServer, m.SqlDatabase, m.SqlUser, m.SqlPas, m.FirmaNo, m.DonemNo,
            m.MailUser, m.MailServer, m.MailPort, m.MailPassword, m.GonderilecekMail,
            m.OtomatikGonderimAktif, m.GonderimSaati,
            m.RaporFatura, m.RaporMalzeme, m.RaporCari, m.RaporCekSenet,
            m.RaporKasa, m.RaporBanka, m.UretimRaporu, m.RaporGenel,
        };
    }
}
