/*
 * Groups constants and enums for a networking plugin: packet-size limits and result codes for a
 * socket, flag bits and protocol kinds for a station URL, and defaults for a voice-chat component.
 */
namespace NexPlugin {
    public class VSocket {
        public const uint MAX_DATA_SIZE = 1250u;

        public const uint MARGIN_SIZE = 12u;

        public const uint DEFAULT_MAX_RECV_PACKTES = 128u;

        /// <summary>
        /// 120000 milliseconds is two minutes.
        /// </summary>
        public const uint TOTAL_NAT_TRAVERSAL_TIMEOUT_MS = 120000u;

        public enum Result
        {
            Success,
            Error,
            WouldBlock,
            PacketBufferFull
        }
    }

    public class StationURL {
        public enum Flags
        {
            /// <summary>
            /// Each flag is a distinct power of two, so flags can be OR-ed together, e.g. BehindNAT
            /// | Public is 0x3.
            /// </summary>
            BehindNAT = 0x1,
            Public = 0x2,
            DetectedByNatCheck = 0x4,
            DetectedByNgs = 0x8
        }

        public enum URLType
        {
            unknown,
            prudp,
            prudps,
            udp
        }
    }

    public class SmartDeviceVoiceChat {
        /// <summary>
        /// Zero serves both as the default channel and as the invalid room ID.
        /// </summary>
        public const uint DEFAULT_CHANNELID = 0u;

        public const uint DEFAULT_HTTP_THREAD_PRIORITY = 16u;

        public const uint INVALID_ROOMID = 0u;

        public enum ShowAppResultStatus
        {
            SHOW_APP_RESULT_STATUS_ERROR = 0,
            SHOW_APP_RESULT_STATUS_CANCELED = 1
        }
    }
}
