/*
 * Stand-in fuer die Zaehlerkarte und ihren Treiber DoInc32.dll, fuer Rechner ohne die Karte; kein
 * Nachbau des echten Treibers. Eine Karte: ihre Zaehlerstaende aendern sich nur ueber DoIncSet, die
 * Ausgaenge von Modul 0 sind auf die Eingaenge zurueckgefuehrt, Sinus und Cosinus folgen der Stelle
 * des Zaehlerstands in seinem Strich (50 Zaehlschritte je Strich). Gebaut mit gcc als
 * DoInc32.dll.so (DoInc32.targets), den Namen, den .NET unter Linux fuer "DoInc32.dll" probiert.
 */
#include <math.h>
#include <stdint.h>

#define KANAELE 3
#define ZAEHLSCHRITTE_JE_STRICH 50
#define AMPLITUDE 1000
#define FEHLER_HANDLE 1
#define FEHLER_KANAL 2
#define FEHLER_MODUL 3

//Strukturen wie INC_COUNTER und INC_COUNTER_EX in src/Alvotro.cs
typedef struct
{
    uint16_t Status;
    int32_t Counter;
    int32_t Reference;
} INC_COUNTER;

typedef struct
{
    uint16_t Status;
    int32_t Counter;
    int32_t Reference;
    int32_t CounterRegister;
    int32_t ReferenceRegister;
    uint16_t IOReg;
    int32_t Sine;
    int32_t Cosine;
} INC_COUNTER_EX;

//Die Karte; ihre Adresse ist das Handle
static struct
{
    uint16_t kanaele;
    int32_t zaehler[KANAELE];
    uint8_t io;
} karte;

static uint32_t Pruefen(void *IncHdl, uint16_t Channel)
{
    if (IncHdl != &karte) return FEHLER_HANDLE;
    if (Channel >= karte.kanaele) return FEHLER_KANAL;
    return 0;
}

uint32_t DoIncOpen(uint16_t *BaseAddress, uint16_t *Channels, void **IncHdl)
{
    karte.kanaele = *Channels < KANAELE ? *Channels : KANAELE; //Karte hat drei Kanaele
    *IncHdl = &karte;
    return 0;
}

//Fuellt ab Counter einen Eintrag je Kanal
uint32_t DoIncRead(void *IncHdl, INC_COUNTER *Counter)
{
    if (IncHdl != &karte) return FEHLER_HANDLE;
    for (int k = 0; k < karte.kanaele; k++)
    {
        Counter[k].Counter = karte.zaehler[k];
    }
    return 0;
}

uint32_t DoIncReadEx(void *IncHdl, INC_COUNTER_EX *CounterEx)
{
    if (IncHdl != &karte) return FEHLER_HANDLE;
    for (int k = 0; k < karte.kanaele; k++)
    {
        double winkel = 2.0 * M_PI * (karte.zaehler[k] % ZAEHLSCHRITTE_JE_STRICH) / ZAEHLSCHRITTE_JE_STRICH;
        CounterEx[k].Counter = karte.zaehler[k];
        CounterEx[k].IOReg = karte.io;
        CounterEx[k].Sine = (int32_t)lround(AMPLITUDE * sin(winkel));
        CounterEx[k].Cosine = (int32_t)lround(AMPLITUDE * cos(winkel));
    }
    return 0;
}

uint32_t DoIncReadIO(void *IncHdl, uint16_t Module, uint8_t *DigIO)
{
    if (IncHdl != &karte) return FEHLER_HANDLE;
    if (Module != 0) return FEHLER_MODUL;
    *DigIO = karte.io; //Ausgaenge auf Eingaenge gespiegelt
    return 0;
}

uint32_t DoIncWriteIO(void *IncHdl, uint16_t Module, uint8_t DigIO)
{
    if (IncHdl != &karte) return FEHLER_HANDLE;
    if (Module != 0) return FEHLER_MODUL;
    karte.io = DigIO;
    return 0;
}

uint32_t DoIncKonfig(void *IncHdl, uint16_t Channel, uint16_t Konfig)
{
    return Pruefen(IncHdl, Channel);
}

uint32_t DoIncSet(void *IncHdl, uint16_t Channel, int32_t Counter)
{
    uint32_t ret = Pruefen(IncHdl, Channel);
    if (ret == 0) karte.zaehler[Channel] = Counter;
    return ret;
}
