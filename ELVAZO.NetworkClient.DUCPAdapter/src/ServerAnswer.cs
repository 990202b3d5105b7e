/*
 * Server replies held as string fields with a raw-data flag; the binary variant sends the payload
 * size as its single field and keeps the payload stream beside it.
 */
using System.IO;
using System.Globalization;

namespace ELVAZO.NetworkClient.DUCPAdapter
{
    class ServerAnswer
    {
        public bool RawData { get; set; }
        public string[] Data { get; set; }

        /// <summary>
        /// Shorthand that leaves RawData false.
        /// </summary>
        public ServerAnswer(params string[] data)
            :this(false, data)
        {
        }

        public ServerAnswer(bool rawData, params string[] data)
        {
            this.RawData = rawData;
            this.Data = data;
        }
    }

    class BinaryServerAnswer : ServerAnswer
    {
        public Stream BinaryStream { get; set; }

        /// <summary>
        /// The size is written with invariant culture, so its digits never depend on the current
        /// locale.
        /// </summary>
        public BinaryServerAnswer(long binarySize, Stream binaryStream)
            : base(binarySize.ToString(NumberFormatInfo.InvariantInfo))
        {
            this.BinaryStream = binaryStream;
        }
    }
}
