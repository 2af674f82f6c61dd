using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
#pragma warning disable CS9216

namespace ABI.WinRT.Interop
{
    /// <inheritdoc cref="global::WinRT.Interop.IAccountsSettingsPaneInterop" />
    internal static class IAccountsSettingsPaneInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IAccountsSettingsPaneInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IAccountsSettingsPaneInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IAccountsSettingsPaneInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("D3EE12AD-3865-4362-9746-B75A682DF0E6")]
    unsafe interface IAccountsSettingsPaneInterop : global::WinRT.Interop.IAccountsSettingsPaneInterop
    {
        static IAccountsSettingsPaneInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IAccountsSettingsPaneInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IAccountsSettingsPaneInterop.GetForWindow(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IAccountsSettingsPaneInterop).TypeHandle);
            return IAccountsSettingsPaneInteropMethods.GetForWindow(thisValue, appWindow, in riid);
        }

        /// <inheritdoc />
        object global::WinRT.Interop.IAccountsSettingsPaneInterop.ShowManageAccountsForWindowAsync(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IAccountsSettingsPaneInterop).TypeHandle);
            return IAccountsSettingsPaneInteropMethods.ShowManageAccountsForWindowAsync(thisValue, appWindow, in riid);
        }

        /// <inheritdoc />
        object global::WinRT.Interop.IAccountsSettingsPaneInterop.ShowAddAccountForWindowAsync(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IAccountsSettingsPaneInterop).TypeHandle);
            return IAccountsSettingsPaneInteropMethods.ShowAddAccountForWindowAsync(thisValue, appWindow, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IDisplayInformationStaticsInterop" />
    internal static class IDisplayInformationStaticsInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IDisplayInformationStaticsInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IDisplayInformationStaticsInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IDisplayInformationStaticsInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("7449121C-382B-4705-8DA7-A795BA482013")]
    unsafe interface IDisplayInformationStaticsInterop : global::WinRT.Interop.IDisplayInformationStaticsInterop
    {
        static IDisplayInformationStaticsInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IDisplayInformationStaticsInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IDisplayInformationStaticsInterop.GetForWindow(global::System.IntPtr window, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IDisplayInformationStaticsInterop).TypeHandle);
            return IDisplayInformationStaticsInteropMethods.GetForWindow(thisValue, window, in riid);
        }

        /// <inheritdoc />
        object global::WinRT.Interop.IDisplayInformationStaticsInterop.GetForMonitor(global::System.IntPtr monitor, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IDisplayInformationStaticsInterop).TypeHandle);
            return IDisplayInformationStaticsInteropMethods.GetForMonitor(thisValue, monitor, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IDragDropManagerInterop" />
    internal static class IDragDropManagerInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IDragDropManagerInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IDragDropManagerInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IDragDropManagerInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("5AD8CBA7-4C01-4DAC-9074-827894292D63")]
    unsafe interface IDragDropManagerInterop : global::WinRT.Interop.IDragDropManagerInterop
    {
        static IDragDropManagerInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IDragDropManagerInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IDragDropManagerInterop.GetForWindow(global::System.IntPtr hwnd, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IDragDropManagerInterop).TypeHandle);
            return IDragDropManagerInteropMethods.GetForWindow(thisValue, hwnd, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IInputPaneInterop" />
    internal static class IInputPaneInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IInputPaneInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IInputPaneInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IInputPaneInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("75CF2C57-9195-4931-8332-F0B409E916AF")]
    unsafe interface IInputPaneInterop : global::WinRT.Interop.IInputPaneInterop
    {
        static IInputPaneInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IInputPaneInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IInputPaneInterop.GetForWindow(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IInputPaneInterop).TypeHandle);
            return IInputPaneInteropMethods.GetForWindow(thisValue, appWindow, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IPlayToManagerInterop" />
    internal static class IPlayToManagerInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IPlayToManagerInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IPlayToManagerInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IPlayToManagerInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("24394699-1F2C-4EB3-8CD7-0EC1DA42A540")]
    unsafe interface IPlayToManagerInterop : global::WinRT.Interop.IPlayToManagerInterop
    {
        static IPlayToManagerInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IPlayToManagerInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static int Do_Abi_ShowPlayToUIForWindow_1(IntPtr thisPtr, IntPtr appWindow)
        {
            try
            {
                global::WinRT.ComWrappersSupport.FindObject<global::WinRT.Interop.IPlayToManagerInterop>(thisPtr).ShowPlayToUIForWindow(appWindow);
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <inheritdoc />
        object global::WinRT.Interop.IPlayToManagerInterop.GetForWindow(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IPlayToManagerInterop).TypeHandle);
            return IPlayToManagerInteropMethods.GetForWindow(thisValue, appWindow, in riid);
        }

        /// <inheritdoc />
        void global::WinRT.Interop.IPlayToManagerInterop.ShowPlayToUIForWindow(global::System.IntPtr appWindow)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IPlayToManagerInterop).TypeHandle);
            IPlayToManagerInteropMethods.ShowPlayToUIForWindow(thisValue, appWindow);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IPrintManagerInterop" />
    internal static class IPrintManagerInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IPrintManagerInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IPrintManagerInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IPrintManagerInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("C5435A42-8D43-4E7B-A68A-EF311E392087")]
    unsafe interface IPrintManagerInterop : global::WinRT.Interop.IPrintManagerInterop
    {
        static IPrintManagerInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IPrintManagerInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IPrintManagerInterop.GetForWindow(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IPrintManagerInterop).TypeHandle);
            return IPrintManagerInteropMethods.GetForWindow(thisValue, appWindow, in riid);
        }

        /// <inheritdoc />
        object global::WinRT.Interop.IPrintManagerInterop.ShowPrintUIForWindowAsync(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IPrintManagerInterop).TypeHandle);
            return IPrintManagerInteropMethods.ShowPrintUIForWindowAsync(thisValue, appWindow, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerConfigurationInterop" />
    internal static class IRadialControllerConfigurationInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerConfigurationInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IRadialControllerConfigurationInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerConfigurationInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("787CDAAC-3186-476D-87E4-B9374A7B9970")]
    unsafe interface IRadialControllerConfigurationInterop : global::WinRT.Interop.IRadialControllerConfigurationInterop
    {
        static IRadialControllerConfigurationInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IRadialControllerConfigurationInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IRadialControllerConfigurationInterop.GetForWindow(global::System.IntPtr hwnd, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IRadialControllerConfigurationInterop).TypeHandle);
            return IRadialControllerConfigurationInteropMethods.GetForWindow(thisValue, hwnd, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerIndependentInputSourceInterop" />
    internal static class IRadialControllerIndependentInputSourceInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerIndependentInputSourceInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IRadialControllerIndependentInputSourceInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerIndependentInputSourceInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("3D577EFF-4CEE-11E6-B535-001BDC06AB3B")]
    unsafe interface IRadialControllerIndependentInputSourceInterop : global::WinRT.Interop.IRadialControllerIndependentInputSourceInterop
    {
        static IRadialControllerIndependentInputSourceInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IRadialControllerIndependentInputSourceInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IRadialControllerIndependentInputSourceInterop.CreateForWindow(global::System.IntPtr hwnd, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IRadialControllerIndependentInputSourceInterop).TypeHandle);
            return IRadialControllerIndependentInputSourceInteropMethods.CreateForWindow(thisValue, hwnd, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerInterop" />
    internal static class IRadialControllerInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IRadialControllerInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IRadialControllerInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("1B0535C9-57AD-45C1-9D79-AD5C34360513")]
    unsafe interface IRadialControllerInterop : global::WinRT.Interop.IRadialControllerInterop
    {
        static IRadialControllerInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IRadialControllerInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IRadialControllerInterop.CreateForWindow(global::System.IntPtr hwnd, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IRadialControllerInterop).TypeHandle);
            return IRadialControllerInteropMethods.CreateForWindow(thisValue, hwnd, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.ISpatialInteractionManagerInterop" />
    internal static class ISpatialInteractionManagerInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.ISpatialInteractionManagerInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => ISpatialInteractionManagerInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.ISpatialInteractionManagerInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("5C4EE536-6A98-4B86-A170-587013D6FD4B")]
    unsafe interface ISpatialInteractionManagerInterop : global::WinRT.Interop.ISpatialInteractionManagerInterop
    {
        static ISpatialInteractionManagerInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.ISpatialInteractionManagerInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.ISpatialInteractionManagerInterop.GetForWindow(global::System.IntPtr window, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.ISpatialInteractionManagerInterop).TypeHandle);
            return ISpatialInteractionManagerInteropMethods.GetForWindow(thisValue, window, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.ISystemMediaTransportControlsInterop" />
    internal static class ISystemMediaTransportControlsInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.ISystemMediaTransportControlsInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => ISystemMediaTransportControlsInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.ISystemMediaTransportControlsInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("DDB0472D-C911-4A1F-86D9-DC3D71A95F5A")]
    unsafe interface ISystemMediaTransportControlsInterop : global::WinRT.Interop.ISystemMediaTransportControlsInterop
    {
        static ISystemMediaTransportControlsInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.ISystemMediaTransportControlsInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.ISystemMediaTransportControlsInterop.GetForWindow(global::System.IntPtr appWindow, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.ISystemMediaTransportControlsInterop).TypeHandle);
            return ISystemMediaTransportControlsInteropMethods.GetForWindow(thisValue, appWindow, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IUIViewSettingsInterop" />
    internal static class IUIViewSettingsInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IUIViewSettingsInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IUIViewSettingsInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IUIViewSettingsInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("3694DBF9-8F68-44BE-8FF5-195C98EDE8A6")]
    unsafe interface IUIViewSettingsInterop : global::WinRT.Interop.IUIViewSettingsInterop
    {
        static IUIViewSettingsInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IUIViewSettingsInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IUIViewSettingsInterop.GetForWindow(global::System.IntPtr hwnd, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IUIViewSettingsInterop).TypeHandle);
            return IUIViewSettingsInteropMethods.GetForWindow(thisValue, hwnd, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IUserConsentVerifierInterop" />
    internal static class IUserConsentVerifierInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IUserConsentVerifierInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IUserConsentVerifierInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IUserConsentVerifierInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("39E050C3-4E74-441A-8DC0-B81104DF949C")]
    unsafe interface IUserConsentVerifierInterop : global::WinRT.Interop.IUserConsentVerifierInterop
    {
        static IUserConsentVerifierInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IUserConsentVerifierInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IUserConsentVerifierInterop.RequestVerificationForWindowAsync(global::System.IntPtr appWindow, string message, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IUserConsentVerifierInterop).TypeHandle);
            return IUserConsentVerifierInteropMethods.RequestVerificationForWindowAsync(thisValue, appWindow, message, in riid);
        }
    }

    /// <inheritdoc cref="global::WinRT.Interop.IWebAuthenticationCoreManagerInterop" />
    internal static class IWebAuthenticationCoreManagerInteropMethods
    {
        /// <inheritdoc cref="global::WinRT.Interop.IWebAuthenticationCoreManagerInterop.AbiToProjectionVftablePtr" />
        public static global::System.IntPtr AbiToProjectionVftablePtr => IWebAuthenticationCoreManagerInterop.AbiToProjectionVftablePtr;
    }

    /// <inheritdoc cref="global::WinRT.Interop.IWebAuthenticationCoreManagerInterop" />
    [DynamicInterfaceCastableImplementation]
    [Guid("F4B8E804-811E-4436-B69C-44CB67B72084")]
    unsafe interface IWebAuthenticationCoreManagerInterop : global::WinRT.Interop.IWebAuthenticationCoreManagerInterop
    {
        static IWebAuthenticationCoreManagerInterop()
        {
            AbiToProjectionVftablePtr = InterfaceImplementation.IWebAuthenticationCoreManagerInterop.Vftbl.AbiToProjectionVftablePtr;
        }

        static readonly global::System.IntPtr AbiToProjectionVftablePtr;

        /// <inheritdoc />
        object global::WinRT.Interop.IWebAuthenticationCoreManagerInterop.RequestTokenForWindowAsync(global::System.IntPtr appWindow, global::Windows.Security.Authentication.Web.Core.WebTokenRequest request, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IWebAuthenticationCoreManagerInterop).TypeHandle);
            return IWebAuthenticationCoreManagerInteropMethods.RequestTokenForWindowAsync(thisValue, appWindow, request, in riid);
        }
        /// <inheritdoc />
        object global::WinRT.Interop.IWebAuthenticationCoreManagerInterop.RequestTokenWithWebAccountForWindowAsync(global::System.IntPtr appWindow, global::Windows.Security.Authentication.Web.Core.WebTokenRequest request, global::Windows.Security.Credentials.WebAccount webAccount, in global::System.Guid riid)
        {
            global::WinRT.IObjectReference thisValue = ((global::WinRT.IWinRTObject)this).GetObjectReferenceForType(typeof(global::WinRT.Interop.IWebAuthenticationCoreManagerInterop).TypeHandle);
            return IWebAuthenticationCoreManagerInteropMethods.RequestTokenWithWebAccountForWindowAsync(thisValue, appWindow, request, webAccount, in riid);
        }
    }
}

namespace WinRT
{
    internal static class ProjectionInitializer
    {
        [ModuleInitializer]
        public static void InitalizeProjection()
        {
            ComWrappersSupport.RegisterProjectionAssembly(typeof(ProjectionInitializer).Assembly);
        }
    }
}
