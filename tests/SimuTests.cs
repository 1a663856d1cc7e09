/*
 * Checks that the simulator works through the IAlvotro interface. Initialising, both read methods,
 * LeseSinusCosinus and ResetCH3 all succeed, positions arrive through the event, and Reset zeroes
 * them.
 */
using System;
using Xunit;

namespace Alvotro.Tests
{
    public class SimuTests
    {
        // Sprungwert -1.0 oder 2.5 mit Rauschen von ±0.005
        static bool IstSprungwert(double pos)
        {
            // Both bounds are inclusive, so a value exactly 0.005 from a step still passes.
            return Math.Abs(pos + 1.0) <= 0.005 || Math.Abs(pos - 2.5) <= 0.005;
        }

        [Fact]
        public void Simulator_LiefertSprungwerteUeberEventUndInterface()
        {
            AlvotroSimu simu = new AlvotroSimu(0);
            IAlvotro alvotro = simu;
            double[] werte = null;
            alvotro.NeueWerte += (sender, pos1, pos2, pos3) => werte = new[] { pos1, pos2, pos3 };

            Assert.Equal("0", alvotro.Initialisieren());
            foreach (Func<string> lesen in new Func<string>[] { alvotro.LeseCounter, alvotro.LeseCounterEx })
            {
                // Clearing werte makes a read that raises no event fail on werte[0] instead of
                // passing on the previous round's values.
                werte = null;
                Assert.Equal("OK", lesen());
                Assert.True(IstSprungwert(werte[0]) && IstSprungwert(werte[1]));
                Assert.Equal(werte, new[] { alvotro.Position1, alvotro.Position2, alvotro.Position3 });
            }
            Assert.Equal("OK", alvotro.LeseSinusCosinus(0));
            Assert.Equal("OK", alvotro.ResetCH3());

            simu.Reset();
            Assert.Equal(0.0, alvotro.Position1);
            Assert.Equal(0.0, alvotro.Position2);
        }
    }
}
