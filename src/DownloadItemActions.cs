namespace eDownloadManager
{
    /// <summary>
    /// Not a flags enum: DOWNLOAD_INSTALL is its own value 4, since DOWNLOAD | INSTALL would give
    /// 3, which is INSTALL.
    /// </summary>
    public enum DownloadItemActions
    {
        NONE = 0,
        INITIALIZE = 1,
        DOWNLOAD = 2,
        INSTALL = 3,
        DOWNLOAD_INSTALL = 4,
    }

    /// <summary>
    /// Backed by ushort so each value fits the 16-bit Machine field of a PE/COFF file header; the
    /// values follow that format's IMAGE_FILE_MACHINE constants.
    /// </summary>
    public enum MachineType : ushort
    {
        /// <summary>
        /// Zero is also default(MachineType), so an unset field reads as unknown.
        /// </summary>
        IMAGE_FILE_MACHINE_UNKNOWN = 0,

        IMAGE_FILE_MACHINE_AM33 = 0x01d3,
        /// <summary>
        /// AMD64 (K8)
        /// </summary>
        IMAGE_FILE_MACHINE_AMD64 = 0x8664, //AMD64 (K8)
        /// <summary>
        /// ARM little endian
        /// </summary>
        IMAGE_FILE_MACHINE_ARM = 0x1c0, //ARM little endian
        /// <summary>
        /// EFI byte code
        /// </summary>
        IMAGE_FILE_MACHINE_EBC = 0x0ebc, //EFI byte code
        IMAGE_FILE_MACHINE_I386 = 0x014c,   // Intel 386.
        IMAGE_FILE_MACHINE_IA64 = 0x0200,   // Intel Itanium
        IMAGE_FILE_MACHINE_M32R = 0x9041, // M32R little endian
        /// <summary>
        /// MIPS16
        /// </summary>
        IMAGE_FILE_MACHINE_MIPS16 = 0x0266, //MIPS16
        /// <summary>
        /// MIPS with FPU
        /// </summary>
        IMAGE_FILE_MACHINE_MIPSFPU = 0x0366, //MIPS with FPU
        /// <summary>
        /// MIPS16 with FPU
        /// </summary>
        IMAGE_FILE_MACHINE_MIPSFPU16 = 0x0466, //MIPS16 with FPU
        /// <summary>
        /// Power PC little endian
        /// </summary>
        IMAGE_FILE_MACHINE_POWERPC = 0x01F0, //Power PC little endian
        IMAGE_FILE_MACHINE_POWERPCFP = 0x01f1,
        IMAGE_FILE_MACHINE_R4000 = 0x0166, // MIPS little endian
        IMAGE_FILE_MACHINE_SH3 = 0x01a2, // SH3 little endian
        IMAGE_FILE_MACHINE_SH3DSP = 0x01a3,
        IMAGE_FILE_MACHINE_SH4 = 0x01a6, // SH4 little endian
        IMAGE_FILE_MACHINE_SH5 = 0x01a8, // SH5
        IMAGE_FILE_MACHINE_THUMB = 0x01c2, // ARM Thumb/Thumb-2 Little-Endian
        IMAGE_FILE_MACHINE_WCEMIPSV2 = 0x0169, // MIPS little-endian WCE v2
    }

    /// <summary>
    /// A value type: assignment copies the three fields, and default(ProductItem) leaves each
    /// string null.
    /// </summary>
    public struct ProductItem
    {
        public string Version;

        public string TargetSystem;

        public string Path;
    }
}
