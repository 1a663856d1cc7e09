/*
 * Reads three incremental encoder channels through the native DoInc32.dll and turns their counts
 * into scaled axis positions. AlvotroSimu offers the same IAlvotro surface without hardware.
 * Alvotro must run Initialisieren first: it stores the driver handle in _IncHdl and configures
 * each channel from the fineinterpol flags, and every later driver call passes that handle.
 * LeseCounter and LeseCounterEx fill the shared counter arrays, compute Position1 to Position3
 * from scale and offset, wrap rotary axes into 0 to 360 and raise NeueWerte. Failures come back as
 * strings: a nonzero driver code as its number, a caught exception as its text.
 */
using System;
using System.Runtime.InteropServices;

namespace Alvotro
{
    //Enthaelt klasse  Alvotro
    //Emulation  fuer Alvotro  AlvotroSimu
    //Interface IAlvotro

    public class Alvotro : IAlvotro
    {
        //Strucktur fuer   DoInc32.dll siehe 
        //symbolische konstanten.h  inc_counter
        //symbolische konstanten.h  inc_counter_ex
        public struct INC_COUNTER
        {
           /// <summary>
           /// DoIncRead receives this struct by ref as the start of the _Counter array, so field
           /// order, types and size must match the driver's layout; a C# struct is laid out
           /// sequentially by default.
           /// </summary>
           public ushort Status;
           public int Counter;
           public int Reference;
        } ;

        /// <summary>
        /// Extended record filled by DoIncReadEx, with the same layout constraint as INC_COUNTER;
        /// LeseSinusCosinus reads its Sine and Cosine fields.
        /// </summary>
        public struct INC_COUNTER_EX
        {
           public ushort Status;
           public int   Counter;
           public int   Reference;
           public int   CounterRegister;
           public int   ReferenceRegister;
           public ushort IOReg;
           public int Sine;
           public int Cosine;
        } ;

        // Standard wenn base nicht mitgegeben wird.
        private ushort[] _BaseAddress = new ushort[2];

        /// <summary>
        /// Stays IntPtr.Zero until DoIncOpen in Initialisieren fills it, so reads and I/O before
        /// that pass a null handle to the driver.
        /// </summary>
        private IntPtr _IncHdl = IntPtr.Zero;

        /// <summary>
        /// One entry per channel, matching _Channels = 3; the index is the channel number that
        /// DoIncKonfig and DoIncSet use.
        /// </summary>
        public INC_COUNTER[] _Counter = new INC_COUNTER[3];
        public INC_COUNTER_EX[] _CounterEx = new INC_COUNTER_EX[3];

        private ushort _Channels;

        /// <summary>
        /// Position units per count; with the default 1.0 each position is the raw count minus its
        /// offset.
        /// </summary>
        private double skalierung1 = 1.0;
        private double skalierung2 = 1.0;
        private double skalierung3 = 1.0;

        /// <summary>
        /// Read only in Initialisieren, so a change takes effect at the next Initialisieren call.
        /// </summary>
        public bool fineinterpol1 { get; set; } = true;
        public bool fineinterpol2 { get; set; } = true;
        public bool fineinterpol3 { get; set; } = true;

        /// <summary>
        /// When true, the matching position is wrapped into the range 0 to below 360 after scaling.
        /// </summary>
        public bool rundachse1;
        public bool rundachse2;
        public bool rundachse3;

        /// <summary>
        /// Subtracted from axes 2 and 3 after scaling; axis 1 uses the Offset1 property instead.
        /// </summary>
        public double offset2;
        public double offset3;

        /// <summary>
        /// Cleared by CounterReset and ResetCH3 after a successful counter set.
        /// </summary>
        public bool ReferenzAlle;


        public double Position1 { get; set; } = 0.0;
        /// <summary>
        /// Strichzahl and Skalierung share one backing field, so setting either one changes the
        /// other.
        /// </summary>
        public int Strichzahl1
        {
            get
            {
                // Inverse of the setter: 360 / 0.0072 / 50 = 1000; Convert.ToInt32 rounds to the
                // nearest integer when the scale was set directly.
                return Convert.ToInt32(360.0 / skalierung1 / 50.0);

            }
            set
            {
                // Example: value 1000 gives 360 / 1000 / 50 = 0.0072 per count; the integer value
                // converts to double, so no integer division occurs.
                skalierung1 = 360.0 / value / 50.0;
            }
        }
        public double Skalierung1
        {
            get { return skalierung1; }
            set { skalierung1 = value; }
        }
        public double Offset1 { get; set; }
        public double Position2 { get; set; } = 0.0;
        public int Strichzahl2
        {
            get
            {
                return Convert.ToInt32(360.0 / skalierung2 / 50.0);
            }
            set
            {
                skalierung2 = 360.0 / value / 50.0;
            }
        }
        public double Skalierung2
        {
            get { return skalierung2; }
            set { skalierung2 = value; }
        }
        public double Position3 { get; set; } = 0.0;
        public int Strichzahl3
        {
            get
            {
                return Convert.ToInt32(360.0 / skalierung3 / 50.0);
            }
            set
            {
                skalierung3 = 360.0 / value / 50.0;
            }
        }
        public double Skalierung3
        {
            get { return skalierung3; }
            set { skalierung3 = value; }
        }

        /// <summary>
        /// Reading goes through LeseIODirekt and can throw on a driver error; writing sends the
        /// byte to module 0.
        /// </summary>
        public byte DigitalIO
        {
            get { return LeseIODirekt(); }
            set { DoIncWriteIO(_IncHdl, 0, value); }
        }

        public event AlvotroMesswertEventHandler NeueWerte;

        [DllImport("DoInc32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DoIncOpen(ref UInt16 BaseAddress, ref UInt16 Channels, ref IntPtr IncHdl);

        [DllImport("DoInc32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DoIncRead(IntPtr IncHdl, ref INC_COUNTER Counter);

        [DllImport("DoInc32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DoIncReadEx(IntPtr IncHdl, ref INC_COUNTER_EX CounterEx);

        [DllImport("DoInc32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DoIncReadIO(IntPtr IncHdl, UInt16 Module, ref byte DigIO);

        [DllImport("DoInc32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DoIncWriteIO(IntPtr IncHdl, UInt16 Module, byte DigIO);

        [DllImport("DoInc32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DoIncKonfig(IntPtr IncHdl, UInt16 Channel, UInt16 Konfig);

        [DllImport("DoInc32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DoIncSet(IntPtr IncHdl, UInt16 Channel, Int32 Counter);


        /// <summary>
        /// Without an argument the default base address 0xE is used; only _BaseAddress[0] is passed
        /// to DoIncOpen.
        /// </summary>
        public Alvotro()
        {
            _BaseAddress[0] = 0xE;
            _BaseAddress[1] = 0x0;
            _Channels = 3; //kanal0 für INC Channel 1, kanal 1 für INC Channel 2
        }

        public Alvotro(ushort baseadress)
        {
            _BaseAddress[0] = baseadress;
            _BaseAddress[1] = 0x0; //nicht benötigt
            _Channels = 3; //kanal0 für INC Channel 1, kanal 1 für INC Channel 2
        }

        /// <summary>
        /// Returns at the first nonzero driver code. On success the result is the code of the final
        /// DoIncWriteIO, so "0" means success; the simulator returns the same "0".
        /// </summary>
        public string Initialisieren() //Aufruf von InitDLI
        {
            try
            {
                UInt32 ret;

                ret = DoIncOpen(ref _BaseAddress[0], ref _Channels, ref _IncHdl);
                if (ret != 0) return ret.ToString();

                if (fineinterpol1)
                {
                    // Konfig 3 is used when fine interpolation is on, 0b01 when it is off. A
                    // nonzero code of a DoIncKonfig call is returned as text.
                    ret = DoIncKonfig(_IncHdl, 0, 3);
                }
                else
                {
                    ret = DoIncKonfig(_IncHdl, 0, 0b01); //Spiegeln nicht vergessen wenn neu aufgesetzt wird
                }
                if (ret != 0) return ret.ToString();

                if (fineinterpol2)
                {
                    ret = DoIncKonfig(_IncHdl, 1, 3);
                }
                else
                {
                    ret = DoIncKonfig(_IncHdl, 1, 0b01); //Spiegeln nicht vergessen wenn neu aufgesetzt wird
                }
                if (ret != 0) return ret.ToString();

                if (fineinterpol3)
                {
                    ret = DoIncKonfig(_IncHdl, 2, 3);
                }
                else
                {
                    ret = DoIncKonfig(_IncHdl, 2, 0b01); //Spiegeln nicht vergessen wenn neu aufgesetzt wird
                }
                if (ret != 0) return ret.ToString();

                // Clears every digital output of module 0 as the last setup step.
                ret = DoIncWriteIO(_IncHdl, 0, 0);

                return ret.ToString();
            }
            catch (Exception ex)
            {
                return "Fehler: " + ex.ToString();
            }
        }

        public string LeseCounter() //Aufruf von   MessenDLI
        {
            try
            {
                // Kept so the overflow check below can compare the new count with the previous
                // one.
                int oldcounter = _Counter[0].Counter; //vorherigen Counter sichern

                // Only _Counter[0] is passed by ref, as the start of the array; the driver fills
                // one entry per channel, so _Counter[1] and _Counter[2] are refreshed too.
                // A nonzero driver code is returned as text, and no position is computed.
                UInt32 ret = DoIncRead(_IncHdl, ref _Counter[0]);
                if (ret != 0) return ret.ToString();

                // Overflow check by sign flip: a jump from negative to above 2000000000 means
                // the 32-bit counter ran below int.MinValue and wrapped, and the reverse case below
                // means it ran past int.MaxValue. Only channel 0 is checked, and the previous value
                // comes from the last read, so the first read after start compares against 0.
                if (_Counter[0].Counter > 2000000000 && oldcounter < 0)
                {
                    throw (new Exception("negativer Zaehlerueberlauf"));
                }
                else if (oldcounter > 2000000000 && _Counter[0].Counter < 0)
                {
                    throw (new Exception("positiver Zaehlerueberlauf"));
                }

                // A factor of 1 leaves axis 1 unscaled beyond skalierung1.
                const int spindelfaktor = 1;

                // Example: skalierung1 0.0072, count 50000, Offset1 10 gives 360 - 10 = 350.
                Position1 = skalierung1 * _Counter[0].Counter * spindelfaktor - Offset1;
                Position2 = skalierung2 * _Counter[1].Counter - offset2;
                Position3 = skalierung3 * _Counter[2].Counter - offset3;

                if (rundachse1)
                {
                    // C# % keeps the sign of the dividend, so -10 % 360 is -10 and the correction
                    // makes it 350; 725 becomes 5 without correction.
                    Position1 %= 360;

                    if (Position1 < 0)
                        Position1 += 360;
                }

                if (rundachse2)
                {
                    Position2 %= 360;

                    if (Position2 < 0)
                        Position2 += 360;
                }

                if (rundachse3)
                {
                    Position3 %= 360;

                    if (Position3 < 0)
                        Position3 += 360;
                }

                // Raised only after a successful read; handlers run synchronously on the caller's
                // thread before "OK" is returned.
                NeueWerte?.Invoke(this, Position1, Position2, Position3);

                return "OK";
            }
            catch (Exception ex)
            {
                // An overflow exception lands here after the array already holds the new counts,
                // so the next call compares against them and reports the same overflow only once.
                return ex.ToString();
            }
        }

        public string LeseCounterEx() //Aufruf von MessenDLI
        {
            try
            {
                // Same flow as LeseCounter, but on _CounterEx, so the two methods keep separate
                // previous values for the overflow check.
                int oldcounter = _CounterEx[0].Counter; //vorherigen Counter sichern
                
                // Passed as the start of _CounterEx, so all three entries are refreshed in one
                // call, as in LeseCounter.
                UInt32 ret = DoIncReadEx(_IncHdl, ref _CounterEx[0]);
                if (ret != 0) return ret.ToString();

                if (_CounterEx[0].Counter > 2000000000 && oldcounter < 0)
                {
                    throw (new Exception("negativer Zaehlerueberlauf"));
                }
                else if (oldcounter > 2000000000 && _CounterEx[0].Counter < 0)
                {
                    throw (new Exception("positiver Zaehlerueberlauf"));
                }

                const int spindelfaktor = 1;

                Position1 = skalierung1 * _CounterEx[0].Counter * spindelfaktor - Offset1;
                Position2 = skalierung2 * _CounterEx[1].Counter - offset2;
                Position3 = skalierung3 * _CounterEx[2].Counter - offset3;

                if (rundachse1)
                {
                    Position1 %= 360;

                    if (Position1 < 0)
                        Position1 += 360;
                }

                if (rundachse2)
                {
                    Position2 %= 360;

                    if (Position2 < 0)
                        Position2 += 360;
                }

                if (rundachse3)
                {
                    Position3 %= 360;

                    if (Position3 < 0)
                        Position3 += 360;
                }

                NeueWerte?.Invoke(this, Position1, Position2, Position3);

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Unlike the string-returning methods this one throws on a driver error and does not
        /// catch, so DigitalIO callers see the exception.
        /// </summary>
        public byte LeseIODirekt() //Digital I und O lesen
        {
            byte res = 0;
            if (DoIncReadIO(_IncHdl, 0, ref res) != 0)
            {
                throw (new Exception("Fehler bei I/O lesen"));
            }
            return res;
        }

        /// <summary>
        /// Overwrites Position1 to Position3 with raw Sine, Cosine and Counter of channel Kanal,
        /// without scaling, offset or NeueWerte. Kanal outside 0 to 2 raises an index exception,
        /// returned as text. It also refreshes _CounterEx[0].Counter, which the next LeseCounterEx
        /// uses as its previous value.
        /// </summary>
        public string LeseSinusCosinus(int Kanal)
        {
            try
            {
                UInt32 ret = DoIncReadEx(_IncHdl, ref _CounterEx[0]);
                if (ret != 0) return ret.ToString();

                Position1 = _CounterEx[Kanal].Sine;
                Position2 = _CounterEx[Kanal].Cosine;
                Position3 = _CounterEx[Kanal].Counter;

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Channels are set in order 0, 1, 2; a failure stops the sequence, leaving later channels
        /// untouched and ReferenzAlle unchanged.
        /// </summary>
        public string CounterReset()
        {
            try
            {
                // A nonzero code of a DoIncSet call is returned as text. After the counter
                // reset, ReferenzAlle is cleared so the axes count as unreferenced.
                UInt32 ret = DoIncSet(_IncHdl, 0, 0);
                if (ret != 0) return ret.ToString();
                ret = DoIncSet(_IncHdl, 1, 0);
                if (ret != 0) return ret.ToString();
                ret = DoIncSet(_IncHdl, 2, 0);
                if (ret != 0) return ret.ToString();
                ReferenzAlle = false;

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Sets only the third channel (index 2) to zero and then clears ReferenzAlle as
        /// CounterReset does.
        /// </summary>
        public string ResetCH3()
        {
            try
            {
                UInt32 ret = DoIncSet(_IncHdl, 2, 0);
                if (ret != 0) return ret.ToString();
                ReferenzAlle = false;

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }
    }

    /// <summary>
    /// Stands in for Alvotro with no driver: reads produce synthetic positions and raise NeueWerte,
    /// while setup, reset and I/O calls return fixed success values.
    /// </summary>
    public class AlvotroSimu : IAlvotro
    {
        readonly Random random;

        public byte DigitalIO { get; set; }
        public double Skalierung1 { get; set; }
        public double Skalierung2 { get; set; }
        public double Skalierung3 { get; set; }
        /// <summary>
        /// The Position properties read and write the public fields Pos1 to Pos3, so both routes
        /// see the same values.
        /// </summary>
        public double Position1 { get { return Pos1; } set { Pos1 = value; } } //Pos1 = skalierung1 * decount - Offset1
        public double Position2 { get { return Pos2; } set { Pos2 = value; } } //Pos2 = skalierung2 * count
        public double Position3 { get { return Pos3; } set { Pos3 = value; } }
        public double Offset1 { get; set; }
        public bool fineinterpol1 { get; set; }
        public bool fineinterpol2 { get; set; }
        public bool fineinterpol3 { get; set; }
        public int Strichzahl1 { get; set; }
        public int Strichzahl2 { get; set; }
        public int Strichzahl3 { get; set; }

        public event AlvotroMesswertEventHandler NeueWerte;

        private void OnNeuerWert(double Pos1, double Pos2, double Pos3)
        {
            NeueWerte?.Invoke(this, Pos1, Pos2, Pos3);
        }

        DateTime ResetTime;

        double ResetPos;
        public double Pos1, Pos2, Pos3;

        /// <summary>
        /// Zeroes the simulated positions; it is not part of IAlvotro, and CounterReset does not
        /// call it.
        /// </summary>
        public void Reset()
        {
            Pos1 = 0.0; Pos2 = 0.0; Pos3 = 0.0;
        }

        public AlvotroSimu(int baseadress)
        {

            random = new Random();
            ResetTime = DateTime.Now;
        }

        /// <summary>
        /// Alternates the level by wall-clock second: seconds whose value mod 5 is 3 or 4 give 2.5,
        /// and 0 to 2 give -1.0, so the level switches every few seconds.
        /// </summary>
        public void WerteAnfragen()
        {
            if (DateTime.Now.Second % 5 > 2)
                ResetPos = 2.5;
            else
                ResetPos = -1.0;

            // NextDouble is in [0, 1), so delta1 lies in [-0.005, 0.005); Pos1 and Pos2 get the
            // same value, and Pos3 keeps whatever it held.
            double delta1 = 0.01 * (random.NextDouble() - 0.5);
            Pos1 = Pos2 = ResetPos + delta1;

            OnNeuerWert(Pos1, Pos2, Pos3);
        }

        /// <summary>
        /// Simulated methods do no work and return the success strings the real class uses.
        /// </summary>
        public string CounterReset()
        {
            return "OK";
        }

        public string Initialisieren() //Aufruf von InitDLI
        {
            return "0";
        }

        public string LeseCounter() //Aufruf von   MessenDLI
        {
            WerteAnfragen();
            return "OK";
        }

        public string LeseCounterEx() //Aufruf von MessenDLI
        {
            WerteAnfragen();
            return "OK";
        }

        public byte LeseIODirekt() //Digital I und O lesen
        {

            return 0;
        }

        public string LeseSinusCosinus(int Kanal)
        {
            return "OK";
        }

        public string ResetCH3()
        {
            return "OK";
        }
    }

    //FuncPtr fuer Delegaten
    public delegate void AlvotroMesswertEventHandler(object sender, double Pos1, double Pos2, double Pos3);

    //Interface fuer beide Klaasen
    public interface IAlvotro
    {
        /// <summary>
        /// Shared by Alvotro and AlvotroSimu, so callers can swap hardware and simulation behind
        /// this type.
        /// </summary>
        byte DigitalIO { get; set; }
        double Skalierung1 { get; set; }
        double Skalierung2 { get; set; }
        double Skalierung3 { get; set; }
        double Position1 { get; set; }
        double Position2 { get; set; }
        double Position3 { get; set; }
        double Offset1 { get; set; }
        bool fineinterpol1 { get; set; }
        bool fineinterpol2 { get; set; }
        bool fineinterpol3 { get; set; }
        int Strichzahl1 { get; set; }
        int Strichzahl2 { get; set; }
        int Strichzahl3 { get; set; }

        event AlvotroMesswertEventHandler NeueWerte;

        //Apicalls sind das hier
        string CounterReset();
        /// <summary>
        /// The string methods report success as "OK", or "0" for Initialisieren, and failure as a
        /// driver code or exception text; LeseIODirekt returns the input byte instead.
        /// </summary>
        string Initialisieren();
        string LeseCounter();
        string LeseCounterEx();
        byte LeseIODirekt();
        string LeseSinusCosinus(int Kanal);
        string ResetCH3();
    }


}
