// Stand-in for the licence component, which is not part of the source. It refuses: Load finds no
// licence and returns false, Verify accepts nothing, and no key, file, date or setting changes that.
namespace App.Archive
{
    using System;

    internal partial class IntegrityBlob
    {
        [Flags]
        internal enum BlobFlags
        {
            None = 0,
            HasData = 1
        }

        [Flags]
        internal enum BlobCapability
        {
            None = 0
        }

        private byte[] blobData;
        private bool isInitialized;
        private BlobFlags blobFlags;

        public string Identifier { get; set; }

        public LicenseKind Kind { get; set; }

        public string LicenseKey { get; set; }

        public BlobCapability Capabilities
        {
            get { return BlobCapability.None; }
        }

        public DateTime ExpiryDateUtc
        {
            get { return DateTime.MinValue; }
        }

        public int DaysRemaining
        {
            get { return 0; }
        }

        public string StatusMessage
        {
            get { return "No licence could be loaded."; }
        }

        public bool Load()
        {
            return false;
        }

        public bool Verify()
        {
            return false;
        }

        public void Close()
        {
        }

        private bool EnsureReady()
        {
            return this.isInitialized;
        }

        private byte[] ComputeChecksum()
        {
            return new byte[0];
        }

        private Exception GetCapabilityError(BlobCapability capability)
        {
            return null;
        }
    }
}
