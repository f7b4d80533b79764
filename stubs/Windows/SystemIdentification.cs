// Stand-in for the Windows Runtime (Microsoft.Windows.SDK.Contracts is not served here):
// Windows.System.Profile and Windows.Storage.Streams as Helper/DeviceHelper calls them. The id
// is drawn from this machine's name, so it is the same on every call on one machine.
using System;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.System.Profile
{
    public enum SystemIdentificationSource
    {
        None,
        Registry
    }

    public sealed class SystemIdentificationInfo
    {
        internal SystemIdentificationInfo(IBuffer id, SystemIdentificationSource source)
        {
            Id = id;
            Source = source;
        }

        public IBuffer Id { get; }

        public SystemIdentificationSource Source { get; }
    }

    public static class SystemIdentification
    {
        public static SystemIdentificationInfo GetSystemIdForPublisher()
        {
            // Unlike the Windows Runtime call, this stub derives the id from the machine name
            // alone, as a 32-byte SHA-256 hash, and always reports the Registry source.
            using (var sha = SHA256.Create())
            {
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                return new SystemIdentificationInfo(new Windows.Storage.Streams.Buffer(bytes), SystemIdentificationSource.Registry);
            }
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public sealed class Buffer : IBuffer
    {
        internal readonly byte[] data;

        public Buffer(byte[] data)
        {
            this.data = data;
        }

        public uint Length => (uint)data.Length;
    }

    public sealed class DataReader
    {
        private readonly byte[] data;
        private int position;

        private DataReader(byte[] data)
        {
            this.data = data;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(((Buffer)buffer).data);
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }
    }
}
