/*
 * Defines the value sets the ESL library exchanges: command identifiers for base stations and
 * labels, error and status codes, option bits for LEDs, sound, NFC, display and radio channels,
 * well-known network protocol numbers, a firmware progress callback type and a port interface.
 * Nothing here holds state or logic, so the numeric values carry the meaning, and renumbering a
 * member changes what is sent or decoded. Many enums are bit sets that are joined with | and
 * tested with & against a mask member. Several enums give two names the same value, and such names
 * compare equal.
 */
using System.ComponentModel;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Each level is its own bit, so levels can be combined. No member is zero, so
    /// default(BatteryLevels) matches no name.
    /// </summary>
    [Flags]
    public enum BatteryLevels
    {
        Full = 1,
        AlmostFull = 2,
        HalfFull = 4,
        Low = 8,
        Empty = 16,
        Unknown = 32,
        Critical = 64,
        Good = 128,
        NotPresent = 256,
        CHARGING = 512,
        BASE_STATION = 1024
    }

    public enum BatteryTypes
    {
        Unknown = 0,
        None = 1,
        AAA = 2,
        AA = 3,
        CR = 4,
        LiIon = 5,
        NFC = 6
    }

    /// <summary>
    /// A BMP file header is 14 bytes and the common DIB info header is 40, so pixel data without a
    /// palette starts at offset 54.
    /// </summary>
    public static class BmpConstants
    {
        public const int BMP_HEADER_SIZE = 14;
        public const int DIB_HEADER_SIZE = 40;
    }

    enum Bootp_Commands
    {
        BOOTP_REQUEST = 1,
        BOOTP_REPLY
    }

    public enum BsCmdId
    {
        BOOT_EVENT = 0,
        RS232_SETUP = 1,
        RESET = 2,
        VERSION = 3,
        RF_CHANNEL = 4,
        PAN_ID = 5,
        LOCAL_NAME = 6,
        MAC_ADDRESS = 7,
        PURGE = 8,
        ENERGY_SCAN = 9,
        SOFTWARE_DATA = 10,
        SOFTWARE_EXECUTE = 11,
        ACTIVATE = 12,
        RF_TEST = 13,
        MEMORY_STATS = 14,
        MIN_MAX_ESL_COUNT = 15,
        ACKNOWLEDGED = 16,
        BUFFER_ERROR = 17,
        UNKNOWN_ERROR = 18,
        /// <summary>
        /// FATAL_ERROR and FORMATTING_ERROR share 19, so they compare equal and cannot both be case
        /// labels in one switch.
        /// </summary>
        FATAL_ERROR = 19,
        FORMATTING_ERROR = 19,
        INTERNAL_ERROR = 20,
        REPORT_ALL_ESLS = 32,
        LAN_ID = 33,
        ENABLE_ENCRYPTION = 34,
        DYNAMIC_POLL_INT_CMD = 35,
        PING = 36,
        SELECT_RADIO_CMD = 37

    }

    public enum ButtonEventAction : byte
    {
        NoAction,
        ShowNextPage,
        ShowPrevPage,
        ShowPageX,
        ShowDefaultImage,
        RefreshImage,
        InvertImage,
        TurnOffLed,
        TurnOnLed,
        Disabled
    }
    enum CmdType
    {
        BS = 0x42,
        ESL = 0x45,
        PING = 0x50
    }
    public enum DitherAlgorithmType
    {
        None,
        Atkinson,
        FloydSteinberg,
        Threshold
    }

    enum Error_Code
    {
        ERROR_NONE = 0,
        ERROR_FILE,
        ERROR_BOOTPD,
        ERROR_TFTPD,
        ERROR_NO_RESPONSE,
        ERROR_MPACKET,
        ERROR_ABORT,
        Mivanix_Error_NoError = ERROR_NONE
    };
    /// <summary>
    /// The test (variant &amp; BLE) != 0 is true for EslConnect (0x254), G1, G3, IR_BLE, G1_EBS and
    /// SG4_Argus, and false for the EBS models, Server and Mivanix3. EBS31 and EBS41 are EBS30 and
    /// EBS40 plus the POE bit 0x100, and Mivanix3 is POE | Server. BLE, BleFlag and BleHpg share
    /// 0x200, so ToString or a switch cannot tell them apart.
    /// </summary>
    public enum EslBaseStationVariant
    {
        UNKNOWN = 0,
        POE = 0x0100,
        BLE = 0x0200,
        EBS30 = 0x4D,
        EBS31 = 0x14D,
        EBS40 = 0x55,
        EBS41 = 0x155,
        EBS50 = 0x47,
        EslConnect = 0x254,
        G1 = 0x25A,
        G3 = 0x259,
        Server = 0xFF,
        BleFlag = BLE,
        EslConnectAPGateway = EslConnect,
        IR_BLE = 0x249,
        G1_EBS = 0x25B,
        Mivanix3 = 0x1FF,
        /// <summary>The BLE gateways that carry images to labels (the BLE flag).</summary>
        BleHpg = BLE,
        /// <summary>A BLE sign gateway this server does not drive (no class creates it).</summary>
        SG4_Argus = 0x25C
    }
    /// <summary>
    /// UNKNOWN is 255 while TIMEOUT_ERROR is 0, so default(EslCmdError) reads as TIMEOUT_ERROR.
    /// Codes 14 to 20 have no name.
    /// </summary>
    public enum EslCmdError
    {
        UNKNOWN=255,
        TIMEOUT_ERROR=0,
        SOFTWARE_UPDATE_ERROR=1,
        SUBPROCESSOR_ERROR=2,
        IMAGE_UPDATE_SYNC_ERROR=3,
        IMAGE_MISSING_FRAME_ERROR=4,
        IMAGE_DECOMPRESSION_ERROR=5,
        IMAGE_ID_ERROR=6,
        IMAGE_OUT_OF_BOUNDS=7,
        HARDWARE_FAILURE=8,
        IMAGE_CONTENT_ERROR=9,
        BOOTLOADER_ERROR=10,
        ENCRYPTED_CONTENT=11,
        FIRMWARE_UNEXPECTED_REQ=12,
        FIRMWARE_INVALID_ERROR=13,
        IMAGE_UPDATE_BUSY=21,
        DISPLAY_BUSY_ERROR=22,
        IMAGE_UNHANDLED_ERROR=23,
    }

    /// <summary>
    /// Each pending step of a label is one bit, tested with (flags &amp; X) != 0. UpdateLanId at
    /// 0x10000 needs more than 16 bits.
    /// </summary>
    [Flags]
    enum EslCmdFlag
    {
        None = 0x0000,
        Disassociate = 0x0001,
        RequestSetting = 0x0002,
        Reset = 0x0004,
        UpdateRequest = 0x0008,
        ImageRefresh = 0x0010,
        SendImage = 0x0020,
        ClearImage = 0x0040,
        PeripheralCmd = 0x0080,
        FirmwareUpdateRequest = 0x0100,
        FirmwareUpdateBusy = 0x0200,
        RfTransmitTest = 0x0400,
        VerifyImage = 0x0800,
        ImageForceRefresh = 0x1000,
        StoreImage = 0x2000,
        ActivePollUpdate = 0x4000,
        RequestAddressChange = 0x8000,
        UpdateLanId = 0x10000,
        /// <summary>
        /// This joins the six image steps into 0x2878, so a single &amp; test shows whether any
        /// image step is still set.
        /// </summary>
        ImageUpdateBusy = ImageRefresh | UpdateRequest | SendImage | ClearImage | VerifyImage | StoreImage,
        /// <summary>
        /// Every bit except 0x100 and 0x200 is set, so flags &amp; ClearFirmware drops both
        /// firmware bits and keeps the rest. For example, 0x0320 becomes 0x0020.
        /// </summary>
        ClearFirmware = ~(FirmwareUpdateRequest | FirmwareUpdateBusy)
    }

    /// <summary>
    /// Members without a value count up from the one before, so LED_CONTROL_CMD is 11 and
    /// SOUND_CONTROL_CMD is 27. The values 6, 16 to 18, 29, 30 and 34 have no name.
    /// </summary>
    enum EslCmdId
    {
        POLL = 0,
        ASSOCIATE,
        INFO,
        RESET,
        ACTIVE_POLL_INTERVAL,
        INPUT_EVENT,
        IMAGE_UPDATE_REQ = 7,
        IMAGE_DATA,
        IMAGE_CLEAR,
        IMAGE_REFRESH,
        LED_CONTROL_CMD,
        IMAGE_DATA_NEW,
        FIRMWARE_UPDATE_REQ_OLD,
        FIRMWARE_UPDATE_DATA,
        FIRMWARE_UPDATE_DONE,
        RF_TEST = 19,
        ERROR_REPORT,
        STORE_IMAGE,
        VERIFY_IMAGE,
        VERIFY_N_REFRESH,
        BACK_LIGHT,
        ADDR_CHANGE,
        REACTIVATE_EVENT,
        SOUND_CONTROL_CMD,
        VIBRATE_CONTROL_CMD,
        IMAGE_SECTION_CMD = 0x1F,
        PURGE_CMD = 0x20,
        FIRMWARE_UPDATE_REQ = 0x21,
        INPUT_EVENT_ENCRYPTED = 0x23,
        MIDI_SOUND_CMD =0x24,
        SYNC_REQUEST_CMD =0x25,
        WHITE_LIST_POLL_CMD=0x26,
        NFC_WRITE_CMD=0x27,
        NFC_SETTINGS_CMD=0x28,
        IMAGE_DATA_PAGED=0x29
    }
    /// <summary>
    /// FIRMWARE follows SETTINGS and so takes 3, the same value as RESET. LED, SOUND, MIDI_SOUND
    /// and NFC reuse the EslCmdId numbers 11, 27, 36 and 40, so a cast between the two enums keeps
    /// those four aligned.
    /// </summary>
    public enum EslCmdType
    {
        IMAGE,
        SETTINGS = 2,
        FIRMWARE,
        RESET = 3,
        DISASSOCIATE = 1,
        LED = (int)EslCmdId.LED_CONTROL_CMD,
        SOUND = (int)EslCmdId.SOUND_CONTROL_CMD,
        MIDI_SOUND = (int)EslCmdId.MIDI_SOUND_CMD,
        NFC = (int)EslCmdId.NFC_SETTINGS_CMD
    }
    /// <summary>
    /// Red and Gold share 4 and compare equal. White is 0, the default.
    /// </summary>
    public enum EslColors
    {
        Black = 1,
        Red = 4,
        Gold = 4,
        White = 0
    }
    /// <summary>
    /// UNKNOWN is -1, which has every bit set, so a bit test on UNKNOWN reports every option as
    /// present. Only an equality test tells UNKNOWN apart.
    /// </summary>
    [Flags]
    public enum EslDisplayOptionType
    {
        UNKNOWN = -1,
        NORMAL = 0,
        FLIPPED = 1,
        NO_DISPLAY = 2,
        FLIPPED_EBS = 4,
        LUT_FROM_FLASH = 8

    }
    /// <summary>
    /// FORMAT_MASK and EMPTY_COLOR_PLANE_FLAG are both 0x06, covering bits 1 and 2.
    /// COMPRESSION_FLAG is bit 0 and RED_YELLOW_FLAG is bit 3. For example, 0x09 is compressed with
    /// the red-yellow bit set, and 0x09 &amp; FORMAT_MASK gives 0, which is MONO.
    /// </summary>
    public enum EslImageFormat
    {
        UNKNOWN = -1,
        MONO = 0,

        FORMAT_MASK = 0x06,
        EMPTY_COLOR_PLANE_FLAG = 0x06,
        COMPRESSION_FLAG = 1,
        PICTURE_DIB = MONO,
        RED_YELLOW_FLAG = 0x08
    }

    /// <summary>
    /// Values are assigned by hand and not in member order: WHITE_LIST_CRC_L takes 26 from
    /// WHITE_LIST_CRC_H, after CARD_OPTIONS at 27. The values 13 and 24 have no name.
    /// </summary>
    public enum EslInfoIds
    {
        DISPLAY_VARIANT = 0,
        ESL_VERSION = 1,
        BATT_VOLTAGE = 2,
        ASSOCIATE_INTERVAL = 3,
        POLLING_INTERVAL = 4,
        POLLING_TIMEOUT = 5,
        RX_LQI = 6,
        IMAGE_ID = 7,
        REPORT_RATIO = 8,
        BOOT_COUNTER = 9,
        TEMPERATURE_FACT = 10,
        CHANNEL_LIST = 11,
        DISPLAY_OPTIONS = 12,
        SUBPROCESSOR_VERSION = 14,
        CHANNEL_LIST_EXT = 15,
        ACTIVE_POLL_INTERVALS = 16,
        BOOTLOADER_VERSION = 17,
        SEC_SINCE_LAST_POLL = 18,
        WHITE_LIST_LAN_ID = 19,
        WHITE_LIST_CNT = 20,
        TEMPERATURE_RANGE = 21,
        DISPLAY_INFO = 22,
        POWER_SAVING_MODE = 23,
        CARD_OPTIONS = 27,
        WHITE_LIST_CRC_H = 25,
        WHITE_LIST_CRC_L,
        NORDIC_OPTIONS = 28,
        FRAME_SEQ_NR=0x5D
    }

    /// <summary>
    /// RED, GREEN and BLUE are bits 0 to 2, and the mixed colors are their unions. DOUBLE is bit 3,
    /// outside COLOR_MASK.
    /// </summary>
    [Flags]
    public enum EslLedColor
    {
        [Description("None")] NONE = 0,
        [Description("Red")] RED = 0b001,
        [Description("Green")] GREEN = 0b010,
        [Description("Blue")] BLUE = 0b100,
        [Description("Orange")] ORANGE = RED | GREEN,
        [Description("Magenta")] MAGENTA = RED | BLUE,
        [Description("Cyan")] CYAN = GREEN | BLUE,
        [Description("White")] WHITE = RED | GREEN | BLUE,
        [Description("Double")] DOUBLE = 8
    }

    /// <summary>
    /// Modes use bits 4 to 6 while EslLedColor uses bits 0 to 3, so a mode and a color never
    /// overlap in one value. For example, FLASH | GREEN gives 0x22.
    /// </summary>
    [Flags]
    public enum EslLedMode
    {
        OFF = 0,
        NONE = OFF,

        ON = 0x10,
        FLASH = 0x20,
        BY_API = 0x40,

        MODE_MASK = ON | FLASH | BY_API
    }

    /// <summary>
    /// Masking with WHITE (0b111) keeps the color bits and drops DOUBLE. For example, RED | DOUBLE
    /// is 9, and 9 &amp; 7 gives 1, which is RED.
    /// </summary>
    public static class EslLedColorMask
    {
        public const EslLedColor COLOR_MASK = EslLedColor.WHITE;
    }

    /// <summary>
    /// The tone sits in bits 0 to 4 (TONE_MASK), the length in bits 5 and 6, and DOTTED in bit 7.
    /// For example, A6 | HALVE is 0x4B, and &amp; TONE_MASK gives back 11. END (0xFF) also masks to
    /// 31, the value of X, so END can only be told apart before masking.
    /// </summary>
    [Flags]
    public enum EslMidiSoundOptionType
    {
        END=0xFF,
        P = 0,
        B5 = 1,
        C6 = 2,  // 1046.5 Hz
        CS6 = 3, // 1108.8 Hz
        D6 = 4,  // 1174.7 Hz
        DS6 = 5,  // 1244.5 Hz
        E6 = 6,  // 1318.5 Hz
        F6 = 7,  // 1396.9 Hz
        FS6 = 8,  // 1480.0 Hz
        G6 = 9,  // 1568.0 Hz
        GS6 = 10, // 1661.2 Hz
        A6 = 11, // 1760.0 Hz
        AS6 = 12, // 1864.7 Hz
        B6 = 13, // 1975.5 Hz
        C7 = 14, // 2093.0 Hz
        CS7 = 15, // 2217.5 Hz
        D7 = 16, // 2349.3 Hz
        DS7 = 17, // 2489.0 Hz
        E7 = 18, // 2637.0 Hz
        F7 = 19, // 2793.8 Hz
        FS7 = 20, // 2960.0 Hz
        G7 = 21, // 3136.0 Hz
        GS7 = 22, // 3322.4 Hz
        A7 = 23, // 3520.0 Hz
        AS7 = 24, // 3729.3 Hz
        B7 = 25, // 3951.1 Hz
        C8 = 26, // 4186.0 Hz
        CS8 = 27, // 4434.9 Hz
        D8 = 28, // 4698.6 Hz
        DS8 = 29, // 4978.0 Hz
        X = 31, // Repeat, 1,2,or 3 times: repval+1
        TONE_MASK = 31, // Tone Mask

        //duration
        QUART = 0x20,
        HALVE = 0x40,
        WHOLE = 0x60,
        DOTTED = 0x80,

        //reps
        TOO_LOW = 1024,
        TOO_HIGH =2048
    }

    /// <summary>
    /// Bits 0x01 to 0x80 fit in one byte, but NdefPrepared at 0x100 does not and is lost if the
    /// value is narrowed to a byte. UNKNOWN is 0, which HasFlag reports as always present.
    /// </summary>
    [Flags]
    public enum EslNfcOptionType
    {
        UNKNOWN = 0x00,
        ENCRYPTION_OFF = 0x01,
        RFU = 0x02,
        NTAG_OFF = 0x04,
        UID_ONLY = 0x08,
        PAYMENT_CARDS = 0x10,
        FELICA = 0x20,
        NFC_A_B = 0x40,
        NFC_OFF = 0x80,
        NdefPrepared = 0x100

    }

    public enum EslPowerSavingType
    {
        DISABLED,
        LOW,
        MEDIUM,
        HIGH
    }
    public enum EslResetType
    {               
        RESET = 0,
        SETTINGS,
        DEFAULT_IMAGE,
        FACTORY_DEFAULT,
        DEACTIVATE
    }

    /// <summary>
    /// Each member is 1 &lt;&lt; n for channel n. For example, CH11 is 0x800, and CH11 | CH26 gives
    /// 0x4000800. Bits 11 to 28 cover the 11 to 28 channel range and fit in a 32-bit int.
    /// </summary>
    [Flags]
    public enum EslScanChannelType
    {
        CH11 = 0b0000100000000000,
        CH12 = 0b0001000000000000,
        CH13 = 0b0010000000000000,
        CH14 = 0b0100000000000000,
        CH15 = 0b1000000000000000,
        CH16 = 1 << 16,
        CH17 = 1 << 17,
        CH18 = 1 << 18,
        CH19 = 1 << 19,
        CH20 = 1 << 20,
        CH21 = 1 << 21, /* Zigbee Channel 21 */
        CH22 = 1 << 22, /* Zigbee Channel 22 */
        CH23 = 1 << 23, /* Zigbee Channel 23 */
        CH24 = 1 << 24, /* Zigbee Channel 24 */
        CH25 = 1 << 25, /* Zigbee Channel 25 */
        CH26 = 1 << 26, /* Zigbee Channel 26 */
        CH27 = 1 << 27,
        CH28 = 1 << 28,
    }

    /// <summary>
    /// REPEAT and REPLAY_X share 65534. REPLAY and REPEAT fit in an unsigned 16-bit number but not
    /// in a signed one.
    /// </summary>
    [Flags]
    public enum EslSoundOptionType
    {
        /* Sound */
        PAUSE = 32767,
        REPEAT = 65534,
        REPLAY = 65533,
        REPLAY_X = 65534,

        /* Tones */
        B5 = 988,
        C6 = 1047, // 1046.5 Hz
        CS6 = 1109, // 1108.8 Hz
        D6 = 1175, // 1174.7 Hz
        DS6 = 1245, // 1244.5 Hz
        E6 = 1319, // 1318.5 Hz
        F6 = 1397, // 1396.9 Hz
        FS6 = 1480, // 1480.0 Hz
        G6 = 1568, // 1568.0 Hz
        GS6 = 1661, // 1661.2 Hz
        A6 = 1760, // 1760.0 Hz
        AS6 = 1865, // 1864.7 Hz
        B6 = 1976, // 1975.5 Hz
        C7 = 2093, // 2093.0 Hz
        CS7 = 2217, // 2217.5 Hz
        D7 = 2349, // 2349.3 Hz
        DS7 = 2489, // 2489.0 Hz
        E7 = 2637, // 2637.0 Hz
        F7 = 2794, // 2793.8 Hz
        FS7 = 2960, // 2960.0 Hz
        G7 = 3136, // 3136.0 Hz
        GS7 = 3322, // 3322.4 Hz
        A7 = 3520, // 3520.0 Hz
        AS7 = 3729, // 3729.3 Hz
        B7 = 3951, // 3951.1 Hz
        C8 = 4186, // 4186.0 Hz
        CS8 = 4435, // 4434.9 Hz
        D8 = 4699, // 4698.6 Hz
        DS8 = 4978, // 4978.0 Hz

    }

    /// <summary>
    /// UNKNOWN is -1 and the rest count up from 0, ending with COMMAND_FAILURE at 21. As a result,
    /// default(EslStatus) is ASSOCIATED, not UNKNOWN.
    /// </summary>
    public enum EslStatus
    {
        UNKNOWN = -1,
        ASSOCIATED,
        POLLING,           /*!< ESL is polling */
        INFO_RECEIVED,     /*!< Information received */
        DISASSOCIATED,
        COMMAND_COMPLETED, /*!< Command is completed */
        COMMAND_NOT_ACCEPTED,
        POLL_TIMEOUT,      /*!< ESL is timed out */
        COMMAND_TIMEOUT,   /*!< ESL timed out before the command is completed */
        ADDRESS_CHANGED,
        DEACTIVATED,
        IMAGE_UPDATE_COMPLETED,
        IMAGE_UPDATE_FAILED,
        FIRMWARE_UPDATE_COMPLETED,
        FIRMWARE_UPDATE_STARTED,
        FIRMWARE_UPDATE_FAILED,
        REACTIVATED,
        INPUT_RECEIVED,
        DELETED,
        IMAGE_PROCESSING,
        COMMAND_PENDING,
        IMAGE_UPDATE_STARTED,
        COMMAND_FAILURE
    }

    /// <summary>
    /// This is the callback type that EslBaseStation.BeginFirmwareUpdate takes. Each call carries
    /// the update parameters, a FirmwareUpdateState and a progress number.
    /// </summary>
    public delegate void FirmwareUpdateProgress(FirmwareUpdateParams p, FirmwareUpdateState state, uint progress);

    /// <summary>
    /// Numbering starts at 1, so default(FirmwareUpdateState) is 0 and matches no member.
    /// </summary>
    public enum FirmwareUpdateState
    {
        UploadProgress = 1,
        UploadError,
        UploadAborted,
        UploadWaiting,
        UploadFirmwareComplete,
        FilewareFileNotValid,
        FirmwareFileValid
    }

    /// <summary>
    /// SSHClientPortComm has members with similar names but does not implement this interface. Its
    /// Open returns bool, and it writes strings and byte arrays rather than Cmd objects.
    /// </summary>
    interface IClientPortComm
    {
        int BytesToRead();
        void Close();
        void Flush();
        string GetName();
        bool IsOpen();
        void Open();
        int Read(byte[] buffer, int offset, int count);
        int Write(Cmd cmd);

    }

    public enum IndicateFailOptions : byte
    {
        None,
        Red,
        Orange
    }

    [Flags]
    public enum IndicateOkOptions : byte
    {
        None,
        Red,
        Orange
    }

    /// <summary>
    /// MAC_LEN matches the 6 bytes per address that EslBaseStation.Scan returns.
    /// </summary>
    enum MPACKET
    {
        HEADER_LEN = 6,
        MAC_REP = 4,
        MAC_LEN = 6,
        LEN = 30,
        MARKER = 0xAA   // start of MPACKET
    }

    /// <summary>
    /// ProtectionMask (0b011) separates the protection level from the other bits. For example,
    /// WriteProtection | DynamicPassword is 5, and 5 &amp; ProtectionMask gives 1, which is
    /// WriteProtection.
    /// </summary>
    [Flags]
    public enum NfcSecurityOptions
    {
        NoProtection = 0,
        WriteProtection = 0b001,
        ReadWriteProtection = 0b010,
        ProtectionMask = WriteProtection | ReadWriteProtection,
        DynamicPassword = 0b100,
        NfcDisabled = 0x80
    }

    public enum RangeVariant
    {
        EE0_RANGE,
        EE3_RANGE,
        PE_RANGE,
        SE_RANGE,
        SE_A_RANGE,
        ME_RANGE,
        DE_RANGE,
        RE_RANGE,
        LSL_RANGE,
        EE_2_4GHZ,
        EE_4_MHZ
    }

    public enum RfTestMode
    {
        Transmit = 0,
        Receive,
        TxRx,
        TxRxEcho,
        PER,
        PER_Echo,
        NO_MODULATION = 6,
        ContinuousWave = 7,
        LQI = 8,
        UNKNOWN = 255
    }
    /// <summary>
    /// Each value equals its angle in degrees, so (int)rotation gives the angle directly.
    /// </summary>
    public enum ScreenRotation
    {
        None = 0,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270
    }
    /// <summary>
    /// The numbers fall as the names rise, from VERY_LOW at 32 to HIGH at 2, halving at each step.
    /// Sorting by raw value therefore reverses the named order.
    /// </summary>
    public enum SoundVolume
    {
        VERY_LOW = 32,
        LOW = 16,
        STANDARD = 8,
        MEDIUM = 4,
        HIGH = 2

    }

    /// <summary>
    /// These match the TFTP packet opcodes 1 to 5.
    /// </summary>
    enum TFTP_Commands
    {
        TFTP_RRQ = 1,
        TFTP_WRQ = 2,
        TFTP_DATA = 3,
        TFTP_ACK = 4,
        TFTP_ERROR = 5
    }

    /// <summary>
    /// 67, 68 and 69 are the standard ports for the BOOTP server, the BOOTP client and TFTP.
    /// </summary>
    enum Udp_Ports
    {
        BOOTP_SERVER_PORT = 67,
        BOOTP_CLIENT_PORT = 68,
        TFTP_PORT = 69,
        MPACKET_PORT = 9,
        TFTP_DATA_PORT = 13633,
        BOOTP_SERVER_DIRECT_PORT = 9767,
        BOOTP_CLIENT_DIRECT_PORT = 9768
    }

    /// <summary>
    /// Each state is its own bit, so several can be set at once. Idle is 0, so HasFlag(Idle) is
    /// true for any value, and only == Idle tests that no bits are set.
    /// </summary>
    [Flags]
    public enum UpdateFlags
    {
        Idle = 0, // Status is idle
        Pending = 1, // Status is pending
        Queued = 2, // Status is queued
        Failed = 4, // Status is failed
        Completed = 8, // Status is completed
        Error = 16, // Error has occurred
        NoRefresh = 32, // this should be set to prevent refresh
        Processing = 64, // Status is processing
        Released = 128, // Status is released
        NoTemplate = 256,
        NotSent = 512,
        Sending = 1024,
        Complete = 2048,
        Timeout = 4096,
        Success = 8192,
        PendingUpdate = 16384,
        ProductTypeMissing = 32768
    }
}
