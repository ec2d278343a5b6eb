/*
 * Maps each GameMode to a fixed set of rule flags. Clean first folds the mode value into the range
 * the Flags table covers, then each extension method reads one flag from that table.
 * ActionValidator.GetValidator turns these flags into its validation rules. Flags not set in a
 * table entry stay false, so the first two modes have neither CanCloseWithJolly nor
 * CanCloseWithoutDiscard.
 */
using System.Collections.Generic;

namespace Burraco.Logic
{
    public static class GameModeExtension
    {
        /// <summary>
        /// One row of rules per mode; unset properties default to false.
        /// </summary>
        private class GameFlags
        {
            public bool MonteScartiChiuso { get; set; }
            public bool ServeBurracoPulito { get; set; }
            public bool TrisValidi { get; set; }
            public bool ItalianMode { get; set; }
            public bool BurrachiRealiENobili { get; set; }
            public bool CanCloseWithJolly { get; set; }
            public bool CanCloseWithoutDiscard { get; set; }
        }

        /// <summary>
        /// Five entries keyed by GameMode. Every value Clean can produce must have an entry here,
        /// or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<GameMode, GameFlags> Flags = new Dictionary<GameMode, GameFlags>
        {
            { GameMode.ClassicBurraco, new GameFlags
                {
                    MonteScartiChiuso = false,
                    ServeBurracoPulito = false,
                    TrisValidi = true,
                    ItalianMode = true,
                    BurrachiRealiENobili = false,
                }
            },
            { GameMode.BurocoBurraco, new GameFlags
                {
                    MonteScartiChiuso = true,
                    ServeBurracoPulito = false,
                    TrisValidi = true,
                    ItalianMode = true,
                    BurrachiRealiENobili = false,
                }
            },
            { GameMode.BurocoBurracoPulito, new GameFlags
                {
                    MonteScartiChiuso = false,
                    ServeBurracoPulito = true,
                    TrisValidi = false,
                    ItalianMode = false,
                    BurrachiRealiENobili = true,
                    CanCloseWithJolly = true,
                    CanCloseWithoutDiscard = true,
                }
            },
            { GameMode.BurocoBurracoScopaHonos, new GameFlags
                {
                    MonteScartiChiuso = true,
                    ServeBurracoPulito = false,
                    TrisValidi = true,
                    ItalianMode = false,
                    BurrachiRealiENobili = true,
                    CanCloseWithJolly = true,
                    CanCloseWithoutDiscard = true,
                }
            },
            { GameMode.BurrachissimoHonos, new GameFlags
                {
                    MonteScartiChiuso = true,
                    ServeBurracoPulito = true,
                    TrisValidi = false,
                    ItalianMode = false,
                    BurrachiRealiENobili = true,
                    CanCloseWithJolly = true,
                    CanCloseWithoutDiscard = true,
                }
            },
        };

        /// <summary>
        /// Keeps the low four bits of the value, then takes the remainder by 5, so the result is
        /// always 0 to 4. Example: 0x13 masks to 3, and 3 % 5 stays 3; 0x0e masks to 14, and 14 % 5
        /// gives 4.
        /// </summary>
        private static GameMode Clean(this GameMode mode)
        {
            return (GameMode)(((int)mode & 0x0f) % 5);
        }

        public static bool MonteScartiChiuso(this GameMode mode)
        {
            return Flags[mode.Clean()].MonteScartiChiuso;
        }

        public static bool ServeBurracoPulito(this GameMode mode)
        {
            return Flags[mode.Clean()].ServeBurracoPulito;
        }

        public static bool TrisValidi(this GameMode mode)
        {
            return Flags[mode.Clean()].TrisValidi;
        }

        public static bool ItalianMode(this GameMode mode)
        {
            return Flags[mode.Clean()].ItalianMode;
        }

        public static bool BurrachiRealiENobili(this GameMode mode)
        {
            return Flags[mode.Clean()].BurrachiRealiENobili;
        }

        public static bool CanCloseWithJolly(this GameMode mode)
        {
            return Flags[mode.Clean()].CanCloseWithJolly;
        }

        public static bool CanCloseWithoutDiscard(this GameMode mode)
        {
            return Flags[mode.Clean()].CanCloseWithoutDiscard;
        }
    }
}
