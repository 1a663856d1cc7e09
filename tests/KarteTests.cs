/*
 * Tests Alvotro against the card by setting raw counts and output bits through a separate driver
 * handle and checking what the instance reads back. Most tests first call Initialisiert, which
 * sets 3600 lines per axis so that one count equals 0.002. They then write counts with Karte and
 * read them through LeseCounter or LeseCounterEx via Lesen. Status comes back as text: "0" from
 * Initialisieren and "OK" from reads, and failed reads give error text, while reading DigitalIO
 * throws.
 */
using System;
using Xunit;

namespace Alvotro.Tests
{
    // Eine Karte je Prozess: alle Tests auf dem Stand-in in dieser Klasse, nacheinander
    public class KarteTests
    {
        // Zaehlerstaende vorgeben ueber das Handle eines zweiten DoIncOpen
        static IntPtr Karte(int zaehler1, int zaehler2, int zaehler3)
        {
            // The tests rely on counts written through this handle reaching the instance's next
            // read, so Karte can be called after Initialisiert.
            ushort basis = 0xE, kanaele = 3;
            IntPtr hdl = IntPtr.Zero;
            Alvotro.DoIncOpen(ref basis, ref kanaele, ref hdl);
            Alvotro.DoIncSet(hdl, 0, zaehler1);
            Alvotro.DoIncSet(hdl, 1, zaehler2);
            Alvotro.DoIncSet(hdl, 2, zaehler3);
            return hdl;
        }

        static Alvotro Initialisiert()
        {
            Alvotro alvotro = new Alvotro { Strichzahl1 = 3600, Strichzahl2 = 3600, Strichzahl3 = 3600 };
            Assert.Equal("0", alvotro.Initialisieren());
            return alvotro;
        }

        static string Lesen(Alvotro alvotro, bool erweitert)
        {
            // Each theory runs through both read methods, so both must give the same status and
            // the same positions.
            return erweitert ? alvotro.LeseCounterEx() : alvotro.LeseCounter();
        }

        [Fact]
        public void Initialisieren_OeffnetKarteUndLoeschtAusgaenge()
        {
            // Sets every output bit before Initialisieren, so the zero read afterwards shows that
            // Initialisieren cleared them.
            Alvotro.DoIncWriteIO(Karte(0, 0, 0), 0, 0xFF);
            Alvotro alvotro = new Alvotro(0x300) { fineinterpol2 = false };

            Assert.Equal("0", alvotro.Initialisieren());
            Assert.Equal(0, alvotro.DigitalIO);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LeseCounter_RechnetDreiAchsenMitOffset(bool erweitert)
        {
            Alvotro alvotro = Initialisiert();
            alvotro.Offset1 = 10;
            alvotro.offset2 = 1;
            alvotro.offset3 = -1;
            double[] werte = null;
            alvotro.NeueWerte += (sender, pos1, pos2, pos3) => werte = new[] { pos1, pos2, pos3 };
            // Worked numbers: 90000 × 0.002 = 180, minus Offset1 10 gives 170; 1000 × 0.002 = 2,
            // minus 1 gives 1; -500 × 0.002 = -1, minus -1 gives 0. The offset is therefore
            // subtracted after scaling.
            Karte(90000, 1000, -500);

            Assert.Equal("OK", Lesen(alvotro, erweitert));
            Assert.Equal(170, werte[0], 9);
            Assert.Equal(1, werte[1], 9);
            Assert.Equal(0, werte[2], 9);
            // The event arguments must equal the Position properties, so a handler sees the same
            // values the properties hold afterwards.
            Assert.Equal(werte, new[] { alvotro.Position1, alvotro.Position2, alvotro.Position3 });
            // Vor Initialisieren: der Treibercode des Null-Handles als Text
            Assert.Equal("1", Lesen(new Alvotro(), erweitert));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LeseCounter_RundachseBildetAuf0Bis360Ab(bool erweitert)
        {
            Alvotro alvotro = Initialisiert();
            alvotro.rundachse1 = alvotro.rundachse2 = alvotro.rundachse3 = true;
            // On a round axis -15000 × 0.002 = -30 wraps to 330, and 200000 × 0.002 = 400 wraps to
            // 40.
            Karte(-15000, 200000, -15000);

            Assert.Equal("OK", Lesen(alvotro, erweitert));
            Assert.Equal(330, alvotro.Position1, 9);
            Assert.Equal(40, alvotro.Position2, 9);
            Assert.Equal(330, alvotro.Position3, 9);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LeseCounter_MeldetZaehlerueberlauf(bool erweitert)
        {
            Alvotro alvotro = Initialisiert();
            // The test expects overflow to be judged on the jump between two reads, so the first
            // read passes and these three steps must stay in this order.
            Karte(-2100000000, 0, 0);
            Assert.Equal("OK", Lesen(alvotro, erweitert));

            // A jump from near int.MinValue to near int.MaxValue counts as the counter wrapping
            // downward, hence negative, and the jump back counts as wrapping upward.
            Karte(2100000000, 0, 0);
            Assert.Contains("negativer Zaehlerueberlauf", Lesen(alvotro, erweitert));

            Karte(-2100000000, 0, 0);
            Assert.Contains("positiver Zaehlerueberlauf", Lesen(alvotro, erweitert));
        }

        [Fact]
        public void DigitalIO_LiestGeschriebeneAusgaengeZurueck()
        {
            Alvotro alvotro = Initialisiert();

            // The written value comes back both through the property and through LeseIODirekt.
            alvotro.DigitalIO = 0xA5;

            Assert.Equal(0xA5, alvotro.DigitalIO);
            Assert.Equal(0xA5, alvotro.LeseIODirekt());
            // Vor Initialisieren: Treiberfehler mit dem Null-Handle
            Exception ex = Assert.Throws<Exception>(() => new Alvotro().DigitalIO);
            Assert.Equal("Fehler bei I/O lesen", ex.Message);
        }

        [Fact]
        public void LeseSinusCosinus_LiefertSignaleDesKanals()
        {
            Alvotro alvotro = Initialisiert();
            // The test expects Position1 to be 0 for both channels and Position2 to change sign
            // between channel 0 and channel 1. It also expects Position3 to carry channel 1's raw
            // count of 1025.
            Karte(0, 1025, 0);

            Assert.Equal("OK", alvotro.LeseSinusCosinus(0));
            double amplitude = alvotro.Position2;
            Assert.Equal("OK", alvotro.LeseSinusCosinus(1));

            Assert.True(amplitude > 0);
            Assert.Equal(new[] { 0.0, -amplitude, 1025.0 }, new[] { alvotro.Position1, alvotro.Position2, alvotro.Position3 });
            // An out-of-range channel yields the exception's text instead of throwing.
            Assert.Contains("IndexOutOfRangeException", alvotro.LeseSinusCosinus(3));
            Assert.Equal("1", new Alvotro().LeseSinusCosinus(0));
        }

        [Fact]
        public void CounterReset_UndResetCH3_SetzenZaehlerAuf0()
        {
            Alvotro alvotro = Initialisiert();
            // Each axis reads 500 × 0.002 = 1, so after ResetCH3 only the third position drops to
            // 0.
            Karte(500, 500, 500);
            // Setting ReferenzAlle first shows that each reset clears it.
            alvotro.ReferenzAlle = true;

            Assert.Equal("OK", alvotro.ResetCH3());
            Assert.False(alvotro.ReferenzAlle);
            alvotro.LeseCounter();
            Assert.Equal(new[] { 1.0, 1.0, 0.0 }, new[] { alvotro.Position1, alvotro.Position2, alvotro.Position3 });

            alvotro.ReferenzAlle = true;
            Assert.Equal("OK", alvotro.CounterReset());
            Assert.False(alvotro.ReferenzAlle);
            alvotro.LeseCounter();
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, new[] { alvotro.Position1, alvotro.Position2, alvotro.Position3 });
        }
    }
}
