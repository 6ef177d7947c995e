namespace Mivanix.EslControl
{
    /// <summary>
    /// The hardware of a label: its panel letter (low 5 bits, 'A' = 1) and feature bits. Two
    /// variants are equal when panel and inks match. Labels fill in range, battery and features as
    /// they report them, so the named variants hand out a fresh copy on every read.
    /// </summary>
    public class EslVariant
    {
        private const int LETTER = 0x1F, RED = 0x20, YELLOW = 0x40, POWER = 0x80, NFC = 0x100,
            NORDIC = 0x200, FLASH = 0x400, LOW_TEMP = 0x800, BUTTON = 0x1000;
        private const int IDENTITY = LETTER | RED | YELLOW;

        private int _code;

        public RangeVariant Range { get; set; }
        public BatteryTypes BatteryType { get; set; }

        /// <summary>A letter ('A'..'Z') is taken as the panel letter, any other value as variant bits.</summary>
        public EslVariant(int code)
        {
            _code = code >= 'A' && code <= 'Z' ? code & LETTER : code;
        }

        public EslVariant(EslVariant other)
        {
            _code = other?._code ?? 0;
            Range = other?.Range ?? default;
            BatteryType = other?.BatteryType ?? default;
        }

        public static EslVariant UNKNOWN => new(0);
        public static EslVariant EE150 => new('A');
        public static EslVariant EE153R => new('A' & LETTER | RED);
        public static EslVariant EE200 => new('C' & LETTER);
        public static EslVariant EE201 => new('C' & LETTER | POWER);
        public static EslVariant EE202 => new('C' & LETTER | NFC);
        public static EslVariant EE202R => new('C' & LETTER | RED);
        public static EslVariant EE290R => new('H' & LETTER | RED);
        public static EslVariant EE440 => new('J');

        /// <summary>
        /// Decodes a label firmware name such as "IRHV0080": character 2 is the panel letter
        /// (character 4 for names starting with 'M'), character 1 the inks and power/NFC,
        /// character 3 external flash ('X') or low temperature ('F').
        /// </summary>
        public static EslVariant FromFirmwareVersion(string version)
        {
            if (string.IsNullOrEmpty(version) || version.Length < 5)
                return UNKNOWN;
            if (version[0] == 'M')
                return new EslVariant(version[4] & LETTER);
            int code = version[2] & LETTER;
            code |= version[1] switch
            {
                'R' => RED,
                'Y' => RED | YELLOW,
                'P' => POWER,
                'L' => NFC | POWER,
                'T' => RED | POWER,
                'S' => RED | NFC | POWER,
                'N' => RED | NFC,
                _ => 0
            };
            code |= version[3] == 'X' ? FLASH : version[3] == 'F' ? LOW_TEMP : 0;
            return new EslVariant(code);
        }

        private bool Get(int bit) => (_code & bit) != 0;
        private void Set(int bit, bool on) => _code = on ? _code | bit : _code & ~bit;

        public char ShortStringVariant
        {
            get => (char)((_code & LETTER) | 0x40);
            set => _code = (_code & ~LETTER) | (value & LETTER);
        }

        public DisplayVariant DisplayType
        {
            get => DisplayVariant.FromShortString(ShortStringVariant);
            set => ShortStringVariant = value?.Letter ?? '@';
        }

        public ColorVariant ColorInfo
        {
            get => Get(YELLOW) ? ColorVariant.BWRY : Get(RED) ? ColorVariant.BWR : ColorVariant.BW;
            set
            {
                Set(RED, value != ColorVariant.BW);
                Set(YELLOW, value == ColorVariant.BWRY);
            }
        }

        public bool HasRed => Get(RED);
        public bool HasYellow => Get(YELLOW);
        public bool IsRed => HasRed && !HasYellow;
        public bool IsYellow => HasYellow && !HasRed;
        public bool HasPower => Get(POWER);
        public bool HasNfc { get => Get(NFC); set => Set(NFC, value); }
        public bool HasExternalFlash { get => Get(FLASH); set => Set(FLASH, value); }
        public bool LowTemperature { get => Get(LOW_TEMP); set => Set(LOW_TEMP, value); }
        public bool IsNordic => Get(NORDIC);
        /// <summary>Labels with power and NFC also carry the button.</summary>
        public bool HasButton => Get(BUTTON) || HasPower && HasNfc;
        public bool CompactImage => IsNordic;
        public int PageSize => IsNordic ? 4096 : 1024;
        public int Width => DisplayType?.Width ?? 0;
        public int Height => DisplayType?.Height ?? 0;
        public ScreenRotation ScreenRotation => DisplayType?.Rotation ?? ScreenRotation.None;

        /// <summary>The panel letter, "?" when unknown.</summary>
        public string ToShortString() => (_code & LETTER) == 0 ? "?" : ShortStringVariant.ToString();

        /// <summary>
        /// Whether firmware built for other fits this label: the panel must match; with
        /// checkFeatures the inks, power and NFC too, unless the label runs its bootloader.
        /// </summary>
        public bool Equals(EslVariant other, bool checkFeatures, bool bootLoader)
        {
            if (other is null || (_code & LETTER) != (other._code & LETTER))
                return false;
            const int features = RED | YELLOW | POWER | NFC;
            return !checkFeatures || bootLoader || (_code & features) == (other._code & features);
        }

        public override bool Equals(object obj) => obj is EslVariant v && (v._code & IDENTITY) == (_code & IDENTITY);
        public override int GetHashCode() => _code & IDENTITY;
        public static bool operator ==(EslVariant a, EslVariant b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(EslVariant a, EslVariant b) => !(a == b);

        /// <summary>
        /// The variant a label address tells: 64-bit radio label addresses carry the panel letter in
        /// their top byte and the feature bits (red, yellow, power, NFC, Nordic) in the next.
        /// </summary>
        internal static EslVariant FromAddress(MAC_Address mac)
        {
            if (mac == null || mac.Length != 8)
                return UNKNOWN;
            int letter = (int)(mac.Int64 >> 56);
            if (letter < 'A' || letter > 'Z')
                return UNKNOWN;
            int flags = (int)(mac.Int64 >> 48) & 0xFF;
            return new EslVariant(letter & LETTER | flags << 4 & (RED | YELLOW | POWER | NFC) | ((flags & 0x20) != 0 ? NORDIC : 0));
        }

        public override string ToString() => (_code & LETTER) == 0 ? "UNKNOWN" : ToShortString() + (HasRed ? "R" : "") + (HasYellow ? "Y" : "");
    }
}
