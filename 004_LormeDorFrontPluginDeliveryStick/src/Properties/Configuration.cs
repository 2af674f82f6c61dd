namespace LormeDor.Front.Plugin.DeliveryStick.Properties
{
    /// <summary>
    /// The plug-in's settings. Defaults are below; the host's config file (section userSettings)
    /// overrides them, and a run or test may set any of them before the plug-in reads it.
    /// </summary>
    internal sealed class Configuration : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Configuration defaultInstance = (Configuration)Synchronized(new Configuration());

        /// <summary>
        /// The settings in use.
        /// </summary>
        public static Configuration Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Address of the network printer for product labels; empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string ProductPrinterIp
        {
            get { return (string)this["ProductPrinterIp"]; }
            set { this["ProductPrinterIp"] = value; }
        }

        /// <summary>
        /// Address of the network printer for modifier labels; empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string ModifiersPrinterId
        {
            get { return (string)this["ModifiersPrinterId"]; }
            set { this["ModifiersPrinterId"] = value; }
        }

        /// <summary>
        /// Address of the network printer for beer-kitchen labels; empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string BeerPrinterIp
        {
            get { return (string)this["BeerPrinterIp"]; }
            set { this["BeerPrinterIp"] = value; }
        }

        /// <summary>
        /// Driver name of the USB printer for product labels; empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string ProductUSBPrinterName
        {
            get { return (string)this["ProductUSBPrinterName"]; }
            set { this["ProductUSBPrinterName"] = value; }
        }

        /// <summary>
        /// Driver name of the USB printer for modifier labels; empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string ModifiersUSBPrinterName
        {
            get { return (string)this["ModifiersUSBPrinterName"]; }
            set { this["ModifiersUSBPrinterName"] = value; }
        }

        /// <summary>
        /// Driver name of the USB printer for beer-kitchen labels; empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string BeerPrinterUSB
        {
            get { return (string)this["BeerPrinterUSB"]; }
            set { this["BeerPrinterUSB"] = value; }
        }

        /// <summary>
        /// TCP port of the network printers.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"9100")]
        public int DefaultPrinterPort
        {
            get { return (int)this["DefaultPrinterPort"]; }
            set { this["DefaultPrinterPort"] = value; }
        }

        /// <summary>
        /// Encoding of the labels sent to network printers.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"utf-8")]
        public string Encoding
        {
            get { return (string)this["Encoding"]; }
            set { this["Encoding"] = value; }
        }

        /// <summary>
        /// Milliseconds between automatic calibrations.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"3600000")]
        public int CalibrationTimeout
        {
            get { return (int)this["CalibrationTimeout"]; }
            set { this["CalibrationTimeout"] = value; }
        }

        /// <summary>
        /// Product id of the takeaway modifier.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"00000000-0000-0000-0000-000000000000")]
        public global::System.Guid TakeAwayGuid
        {
            get { return (global::System.Guid)this["TakeAwayGuid"]; }
            set { this["TakeAwayGuid"] = value; }
        }

        /// <summary>
        /// Kitchen ids (Guid.ToString() form) whose dishes go to the beer printer.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" />")]
        public global::System.Collections.Specialized.StringCollection BeerCookingPlace
        {
            get { return (global::System.Collections.Specialized.StringCollection)this["BeerCookingPlace"]; }
            set { this["BeerCookingPlace"] = value; }
        }

        /// <summary>
        /// Product labels in the 300 dpi layout.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"False")]
        public bool Сonfigpring300dpiProduct
        {
            get { return (bool)this["Сonfigpring300dpiProduct"]; }
            set { this["Сonfigpring300dpiProduct"] = value; }
        }

        /// <summary>
        /// Modifier labels in the 300 dpi layout.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"False")]
        public bool Сonfigpring300dpiModifire
        {
            get { return (bool)this["Сonfigpring300dpiModifire"]; }
            set { this["Сonfigpring300dpiModifire"] = value; }
        }

        /// <summary>
        /// Modifier labels in the 300 dpi smoke layout.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"False")]
        public bool SmokeСonfigpring300dpiModifire
        {
            get { return (bool)this["SmokeСonfigpring300dpiModifire"]; }
            set { this["SmokeСonfigpring300dpiModifire"] = value; }
        }

        /// <summary>
        /// Modifier labels in the 300 dpi layout without QR code.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"False")]
        public bool NoqrModifireprint300dpi
        {
            get { return (bool)this["NoqrModifireprint300dpi"]; }
            set { this["NoqrModifireprint300dpi"] = value; }
        }

        /// <summary>
        /// Base address of the back-office server, ending in a slash.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"https://127.0.0.1:8443/")]
        public string IikoAddresServer
        {
            get { return (string)this["IikoAddresServer"]; }
            set { this["IikoAddresServer"] = value; }
        }

        /// <summary>
        /// Back-office login.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string IikoLogin
        {
            get { return (string)this["IikoLogin"]; }
            set { this["IikoLogin"] = value; }
        }

        /// <summary>
        /// Back-office password, as the server takes it.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue(@"")]
        public string IikoPassword
        {
            get { return (string)this["IikoPassword"]; }
            set { this["IikoPassword"] = value; }
        }
    }
}
