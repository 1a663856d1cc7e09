/*
 * Checks that Strichzahl and Skalierung are two views of one setting. In these numbers their
 * product stays 7.2: 3600 gives 0.002, and 0.001 gives 7200.
 */
using Xunit;

namespace Alvotro.Tests
{
    public class SkalierungTests
    {
        [Fact]
        public void Strichzahl_UndSkalierung_RechnenIneinanderUm()
        {
            Alvotro alvotro = new Alvotro();

            alvotro.Strichzahl1 = 3600;
            alvotro.Strichzahl2 = 3600;
            alvotro.Strichzahl3 = 3600;
            Assert.Equal(0.002, alvotro.Skalierung1, 12);
            Assert.Equal(0.002, alvotro.Skalierung2, 12);
            Assert.Equal(0.002, alvotro.Skalierung3, 12);

            // Setting Skalierung replaces Strichzahl, so whichever was set last decides both.
            alvotro.Skalierung1 = 0.001;
            alvotro.Skalierung2 = 0.001;
            alvotro.Skalierung3 = 0.001;
            Assert.Equal(7200, alvotro.Strichzahl1);
            Assert.Equal(7200, alvotro.Strichzahl2);
            Assert.Equal(7200, alvotro.Strichzahl3);

            // 0 Striche: Skalierung unendlich, zurueck gerundet 0
            alvotro.Strichzahl1 = 0;
            Assert.True(double.IsPositiveInfinity(alvotro.Skalierung1));
            Assert.Equal(0, alvotro.Strichzahl1);
        }
    }
}
