/*
 * Declares the Windows Shell folder objects as late-bound COM dispatch interfaces: Folder returns
 * its item collection and copies items into itself, FolderItem says whether an item is a folder
 * and returns that folder object, and FolderItems can be walked with foreach. Every call goes
 * through IDispatch by the DispId on each member, so those numbers must match the shell's own
 * dispatch ids; the Guid values identify the interfaces.
 */
namespace Shell32
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [DefaultMember("Title")]
    [ComImport]
    [TypeIdentifier]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        [DispId(1610743812)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
        [DispId(1610743816)]
        void CopyHere([In, MarshalAs(UnmanagedType.Struct)] object vItem, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vOptions);
    }

    [ComImport]
    [DefaultMember("Name")]
    [TypeIdentifier]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem
    {
        object GetFolder
        {
            [DispId(1610743814)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        bool IsFolder
        {
            [DispId(1610743816)]
            get;
        }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItems : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard enumerator id; the custom marshaler wraps the IEnumVARIANT the
        /// shell returns as a .NET IEnumerator, so foreach over FolderItems works.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
