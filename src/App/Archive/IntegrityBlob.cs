/*
 * Keeps a byte payload together with a HasData flag that records whether the payload is present.
 * The payload can be read or written as raw bytes or as Base64, checked against ComputeChecksum,
 * and its capability bits can be rendered as text. Getters call EnsureReady first, and setters
 * throw while isInitialized is false. The Base64 setter decodes its input and hands the bytes to
 * Data, so that flag and payload change together.
 */
namespace App.Archive
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Security.Permissions;
    using System.Text;

    internal partial class IntegrityBlob
    {
        public byte[] Data
        {
            get
            {
                bool ready = EnsureReady();

                return this.blobData;
            }
            set
            {
                if (!this.isInitialized)
                    throw new System.InvalidOperationException(StringTable.GetString(38976));

                // An empty array is treated like null: the payload is dropped and HasData is
                // cleared, so HasPayload is false for zero-length data.
                if (value == null || value.Length == 0)
                {
                    this.blobData = null;
                    this.blobFlags &= ~BlobFlags.HasData;
                    return;
                }

                this.blobData = value;
                this.blobFlags |= BlobFlags.HasData;
            }
        }

        public string DataBase64
        {
            get
            {
                bool ready = EnsureReady();

                if (this.HasPayload)
                    return System.Convert.ToBase64String(this.blobData);
                else
                    return string.Empty;
            }
            set
            {
                if (!this.isInitialized)
                    throw new System.InvalidOperationException(StringTable.GetString(38976));

                // Unlike Data, a null or empty string leaves the current payload unchanged instead
                // of clearing it.
                if (value == null || value.Length == 0)
                    return;

                byte[] bytes = System.Convert.FromBase64String(value);
                this.Data = bytes;
            }
        }

        public bool HasPayload
        {
            get
            {
                bool ready = EnsureReady();

                return ((this.blobFlags & BlobFlags.HasData) != 0);
            }
        }
        
        /// <summary>
        /// Compares the stored bytes one by one with ComputeChecksum's result. A length mismatch,
        /// any differing byte or any exception gives false, and a null blobData also ends in the
        /// catch.
        /// </summary>
        public virtual bool VerifyChecksum()
        {
            try
            {
                byte[] serialData = this.ComputeChecksum();

                if (this.blobData.Length != serialData.Length)
                    return false;

                for (int n = 0; n < this.blobData.Length; n++)
                {
                    if (serialData[n] != this.blobData[n])
                        return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        
        public string DescribeCapabilities()
        {
            StringBuilder sb = new StringBuilder();

            // Tests single bits from 1 up to 0x4000000, which is 27 positions. For example,
            // Capabilities with bits 2 and 8 set gives two entries joined by the separator string.
            for (int i = 1; i <= 0x4000000; i = i << 1)
            {
                if (((int)this.Capabilities & i) != 0)
                {
                    if (sb.Length > 0)
                        sb.Append(StringTable.GetString(42));

                    sb.Append(((BlobCapability)i).ToString());

                    sb.Append(StringTable.GetString(44766));

					Exception x = this.GetCapabilityError((BlobCapability)i);

					// Appends the capability's error message unless there is none or MessageFilter
					// rejects it, in which case a fixed string takes its place.
					if (x != null && !MessageFilter.IsFiltered(x.Message))
                        sb.Append(x.Message);
                    else
                        sb.Append(StringTable.GetString(44771));
                }
            }

            return sb.ToString();
        }
    }
}
