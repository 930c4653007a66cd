/*
 * Wraps a native catalog manager handle and keeps a managed view of it: a list of top-level
 * catalog nodes and a dictionary from FBlock ID to FBlock node. Both constructors obtain a handle
 * and then call Init, which builds these collections through UpdateFCatList. A static stamp is
 * bumped on every change notification, which lets nodes created earlier detect through IsValid
 * that they are stale. Lookups run from the FBlock, to its first instance, to a function inside
 * that instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
#pragma warning disable 1591
namespace Vector.MOST
{
    public partial class MostFCatDatabaseNET : IFCatManager
    {
        public virtual event EventHandler FCatDatabaseChanging;
        /// <summary>
        /// The raise helpers pass null EventArgs, so subscribers must not rely on a non-null
        /// argument.
        /// </summary>
        protected virtual void raise_FCatDatabaseChanging(object sender, EventArgs e) { if (FCatDatabaseChanging != null) { FCatDatabaseChanging(sender, e); } }
        public virtual event EventHandler FCatDatabaseChanged;
        protected virtual void raise_FCatDatabaseChanged(object sender, EventArgs e) { if (FCatDatabaseChanged != null) { FCatDatabaseChanged(sender, e); } }
        public MostFCatDatabaseNET()
        {
            mMngr = GetManagerHandle();
            Init();
        }

        public MostFCatDatabaseNET(string moduleName)
        {
            // Asks the native layer for a manager bound to the named module instead of the default
            // manager.
            mMngr = NativeMethods.gMXIFCatMngrModule(moduleName);
            Init();
        }

        public virtual IList<IFCatNode> FCatList
        {
            get
            {
                return mFCatList;
            }
        }
        /// <summary>
        /// Answers only from the cache built by UpdateFCatList without any native call, so an ID
        /// unknown at the last reload yields null.
        /// </summary>
        public virtual IFCatNode GetFBlockNode(uint fblockID)
        {
            if (mFBlockCache.Count == 0)
                return null;
            IFCatNode node;
            if (mFBlockCache.TryGetValue(fblockID, out node))
                return node;
            return null;
        }
        public virtual IFCatNode GetInstanceNode(uint fblockID, uint instID)
        {
            IFCatNode fblock;
            IFCatNode result = null;

            fblock = GetFBlockNode(fblockID);

            if (fblock == null)
                return null;

            // Takes the node that the FBlock exposes under FBlockInstanceFirstRead; any status
            // other than Ok yields null.
            if (FCatResult.Ok != fblock.GetAttrNode(FCatAttr.FBlockInstanceFirstRead, ref result))
            {
                return null;
            }
            return result;
        }
        public virtual IFCatNode GetFunctionNode(uint fblockID, uint instID, uint functionID)
        {
            IFCatNode instance, result;
            instance = GetInstanceNode(fblockID, 0);
            if (instance == null)
                return null;
            result = null;
            // Searches the instance's Function children for the one whose FunctionId attribute
            // equals functionID.
            if (FCatResult.Ok == instance.GetSubNode(FCatNodeType.Function, FCatAttr.FunctionId, functionID, ref result))
            {
                return result;
            }
            return null;
        }
        /// <summary>
        /// Shared by all managers and incremented before each reload in OnMostFCatsChanged.
        /// MostFCatNodeNET copies it at construction, so a node created at stamp 3 reports IsValid
        /// false once the stamp reaches 4.
        /// </summary>
        static uint sDatabaseStampCurrent = 0;

        public static uint GetDatabaseStampCurrent()
        {
            return sDatabaseStampCurrent;
        }

        public virtual void OnMostFCatsChanging()
        {
            raise_FCatDatabaseChanging(this, null);
        }

        public virtual void OnMostFCatsChanged()
        {
            // The stamp is bumped first so that nodes created by the reload below carry the new
            // value and stay valid, while older nodes do not.
            ++sDatabaseStampCurrent;
            UpdateFCatList();
            raise_FCatDatabaseChanged(this, null);
        }

        void Init()
        {
            // Both collections must exist before UpdateFCatList runs, because it clears and then
            // fills them.
            this.mFCatList = new List<IFCatNode>();
            this.mFBlockCache = new Dictionary<uint, IFCatNode>();

            UpdateFCatList();
        }

        public virtual unsafe void CloseFCat(String fcatPath, Int32 channel)
        {
            // Cached nodes are dropped before the native close, and the collections are rebuilt
            // afterwards from whatever catalogs remain.
            this.mFCatList.Clear();
            this.mFBlockCache.Clear();
            // The path is marshalled as an ANSI string into unmanaged memory for the native call
            // and freed right after that call returns.
            IntPtr szFilename = Marshal.StringToHGlobalAnsi(fcatPath);
            SByte* ptr = (SByte*)szFilename.ToPointer();
            NativeMethods.gMXTCloseFCat(this.mMngr, ptr, (UInt16)channel);
            Marshal.FreeHGlobal(szFilename);
            UpdateFCatList();
        }

        void UpdateFCatList()
        {
            ulong handle;
            mFCatList.Clear();
            mFBlockCache.Clear();
            // Catalogs are fetched by index, using the current list length as the next index,
            // until the native call stops returning Ok. Each catalog's FBlock children go into the
            // cache keyed by NodeId, so an FBlock in a later catalog with the same ID overwrites
            // the earlier entry.
            while (NativeMethods.gMXTGetFCat(mMngr, mFCatList.Count, out handle) == FCatResult.Ok)
            {
                IFCatNode fcat = new MostFCatNodeNET(handle);
                mFCatList.Add(fcat);
                IEnumerator fblocks = fcat.SubNodeList;
                // SubNodeList is null when the child query fails, and that catalog then adds no
                // FBlocks.
                while (fblocks != null && fblocks.MoveNext())
                {
                    IFCatNode fblock = (IFCatNode)fblocks.Current;
                    mFBlockCache[(uint)fblock.NodeId] = fblock;
                }
            }
        }

        static ulong GetManagerHandle()
        {
            return NativeMethods.gMXIFCatMngr();
        }
        ulong mMngr;
        uint mDatabaseStamp;
        IList<IFCatNode> mFCatList;
        IDictionary<uint, IFCatNode> mFBlockCache;
    }
}
