/*
 * Reads the three axis positions either from the simulator or from the card. With the single
 * argument simu it reads the simulator three times. Otherwise it takes three counts, initialises
 * an Alvotro with 3600 lines per axis, writes the counts through a second driver handle and reads
 * once. Both paths print positions from the NeueWerte handler, while the returned text only
 * carries the status.
 */
using System;
using System.Threading;

namespace Alvotro.Beispiel
{
    //Beispiel: Achsen lesen auf dem Stand-in der Karte oder mit dem Simulator
    class Program
    {
        static void NeueWerte(object sender, double Pos1, double Pos2, double Pos3)
        {
            Console.WriteLine("Position1 = " + Pos1 + ", Position2 = " + Pos2 + ", Position3 = " + Pos3);
        }

        static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "simu")
            {
                IAlvotro simu = new AlvotroSimu(0);
                simu.NeueWerte += NeueWerte;
                Console.WriteLine("Initialisieren: " + simu.Initialisieren());
                for (int i = 0; i < 3; i++)
                {
                    // Sleeps only between reads, so the three reads span about two seconds.
                    if (i > 0) Thread.Sleep(1000);
                    Console.WriteLine("LeseCounter: " + simu.LeseCounter());
                }
                return;
            }
            if (args.Length != 3)
            {
                Console.WriteLine("Aufruf: COUNT1 COUNT2 COUNT3 | simu");
                return;
            }

            // 3600 lines give 0.002 per count, so an argument of 90000 reads as 180 before any
            // offset.
            IAlvotro alvotro = new Alvotro { Strichzahl1 = 3600, Strichzahl2 = 3600, Strichzahl3 = 3600 };
            alvotro.NeueWerte += NeueWerte;
            Console.WriteLine("Initialisieren: " + alvotro.Initialisieren());

            // Die Achsen haben sich bewegt: Zaehlerstaende ueber ein zweites DoIncOpen vorgeben
            ushort basis = 0xE, kanaele = 3;
            IntPtr hdl = IntPtr.Zero;
            Alvotro.DoIncOpen(ref basis, ref kanaele, ref hdl);
            for (ushort kanal = 0; kanal < 3; kanal++)
            {
                // int.Parse throws on a non-numeric argument, and each argument's index is also
                // its channel number.
                Alvotro.DoIncSet(hdl, kanal, int.Parse(args[kanal]));
            }

            Console.WriteLine("LeseCounter: " + alvotro.LeseCounter());
        }
    }
}
