/*
 * Represents one node of a native catalog tree through its native handle and reads each attribute
 * on demand with NativeMethods calls that return an FCatResult status. The node's kind comes from
 * its NodeType attribute. SubNodeType maps that kind to the kind of children to enumerate: catalog
 * to FBlock, FBlock to instance, instance to function, function to operation, and operation or
 * parameter to parameter. Child lists are fetched once and cached, while enum values are fetched
 * again on each read. The database stamp copied at construction lets IsValid tell whether the node
 * predates the last catalog change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
namespace Vector.MOST
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed partial class MostFCatNodeNET : IFCatNode, IDisposable
    {
        /// <summary>
        /// Native attribute codes that IsMethod and IsSignal compare against the FunctionType and
        /// ParamType attributes.
        /// </summary>
        private const int FunctionTypeMethod = 2;
        private const int ParamTypeSignal = 18;

        public MostFCatNodeNET(ulong mMXTNode)
        {
            this.mMXTNode = mMXTNode;
            // Captured once at construction; IsValid later compares it with the live stamp.
            this.mDatabaseStamp = MostFCatDatabaseNET.GetDatabaseStampCurrent();
            this.mSubNodeList = null;
        }

        public bool IsValid()
        {
            return (mDatabaseStamp == MostFCatDatabaseNET.GetDatabaseStampCurrent());
        }

        public bool HasSubNodes
        {
            get
            {
                // Reading SubNodeList fills mSubNodeList as a side effect, and the enumerator it
                // returns is not used. A failed fetch leaves the cache null, so HasSubNodes
                // reports false and the next access tries again.
                IEnumerator subNodes = this.SubNodeList;
                return ((this.mSubNodeList != null) && this.mSubNodeList.Count > 0);
            }
        }

        public IEnumerator SubNodeList
        {
            get
            {
                if (this.mSubNodeList == null)
                {
                    // Loaded on first access only. An empty list is cached as well, so later reads
                    // make no native call, while a failed fetch leaves null and is retried.
                    GetSubNodeList(this.SubNodeType, ref this.mSubNodeList);
                }
                if (this.mSubNodeList != null)
                {
                    return this.mSubNodeList.GetEnumerator();
                }
                else
                {
                    return null;
                }
            }
        }

        public IEnumerator EnumList
        {
            get
            {
                IList<IFCatNode> enumList = null;

                // Not cached: each read enumerates the EnumValue children again and returns null
                // when the native fetch fails.
                GetSubNodeList(FCatNodeType.EnumValue, ref enumList);

                if (enumList != null)
                {
                    return enumList.GetEnumerator();
                }
                else
                {
                    return null;
                }
            }
        }

        public FCatNodeType NodeType
        {
            get
            {
                // If the attribute read fails, the default 0 is cast to the enum.
                int val = 0;
                GetAttrInt(FCatAttr.NodeType, ref val);
                return (FCatNodeType)val;
            }
        }

        public ParameterType ParamType
        {
            get
            {
                int val = 0;
                GetAttrInt(FCatAttr.ParamType, ref val);
                return (ParameterType)val;
            }
        }

        public string NodeName
        {
            get
            {
                string name = null;
                // Stream-case parameters try SequenceEnumName first and then ParamAddressSym. If
                // neither sets a string, and for every other node, the plain Name attribute is
                // used, and the result stays null if that read also fails.
                if ((this.NodeType == FCatNodeType.Param) && (this.ParamType == ParameterType.StreamCase))
                {
                    if (GetAttrString(FCatAttr.SequenceEnumName, ref name) != FCatResult.Ok)
                        GetAttrString(FCatAttr.ParamAddressSym, ref name);
                }
                if (name == null)
                {
                    GetAttrString(FCatAttr.Name, ref name);
                }
                return name;
            }
        }

        public int NodeId
        {
            get
            {
                int val = 0;
                GetAttrInt(FCatAttr.Id, ref val);
                return val;
            }
        }

        public string NodeDescription
        {
            get
            {
                string description;
                string bitDescTrue = null;
                string bitDescFalse = null;
                // Starts empty so that a missing Description still yields a non-null string.
                description = "";
                GetAttrString(FCatAttr.Description, ref description);
                // For bit parameters both bit texts are appended only when both are non-empty. For
                // example, Description "Mode" with false text "off" and true text "on" gives
                // "Mode\r\n0: off\r\n1: on"; with an empty Description the leading line break is
                // left out.
                if ((this.NodeType == FCatNodeType.Param) && (this.ParamType == ParameterType.Bit))
                {
                    bitDescTrue = "";
                    // Both texts start as the empty string so the length checks below work when
                    // either attribute is missing.
                    bitDescFalse = bitDescTrue;
                    GetAttrString(FCatAttr.BitDescFalse, ref bitDescFalse);
                    GetAttrString(FCatAttr.BitDescTrue, ref bitDescTrue);
                    if (bitDescFalse.Length > 0 && bitDescTrue.Length > 0)
                    {
                        if (description.Length > 0) description += "\r\n";
                        description += "0: " + bitDescFalse + "\r\n1: " + bitDescTrue;
                    }
                }
                return description;
            }
        }

        public string NodeFCatPath
        {
            get
            {
                string fCatPath = "";
                GetAttrString(FCatAttr.FCatAbsPath, ref fCatPath);
                return fCatPath;
            }
        }

        public string SymID
        {
            get
            {
                string symId = "";
                // Parameters use their ParamAddressSym symbol when it can be read; every other
                // case falls back to NodeName, which may be null.
                if (this.NodeType == FCatNodeType.Param)
                {
                    if (GetAttrString(FCatAttr.ParamAddressSym, ref symId) == FCatResult.Ok)
                    {
                        return symId;
                    }
                }
                return NodeName;
            }
        }

        public bool IsMethod
        {
            get
            {
                bool isMethod = false;

                if (this.NodeType == FCatNodeType.Function)
                {
                    int functionType = 0;
                    // A failed FunctionType read leaves the result false instead of treating the
                    // function as a method.
                    if (GetAttrInt(FCatAttr.FunctionType, ref functionType) == FCatResult.Ok)
                    {
                        isMethod = (functionType == FunctionTypeMethod);
                    }
                }
                return isMethod;
            }
        }

        public bool IsSignal
        {
            get
            {
                bool isSignal = false;

                if (this.NodeType == FCatNodeType.Param)
                {
                    int paramType = 0;
                    if (GetAttrInt(FCatAttr.ParamType, ref paramType) == FCatResult.Ok)
                    {
                        isSignal = (paramType == ParamTypeSignal);
                    }
                }
                return isSignal;
            }
        }

        public bool IsRequest
        {
            get
            {
                bool isRequest = false;
                int opType = 0;

                if (this.NodeType == FCatNodeType.Operation)
                {
                    if (GetAttrInt(FCatAttr.OpType, ref opType) == FCatResult.Ok)
                    {
                        // Any OpType value below 9 counts as a request, and a failed read counts
                        // as not a request.
                        isRequest = (opType < 9);
                    }
                }
                return isRequest;
            }
        }

        public bool IsDescriptionParam
        {
            get
            {
                bool isDesc = false;
                int val = 0;

                if (this.NodeType == FCatNodeType.Param)
                {
                    if (GetAttrInt(FCatAttr.ParamIsDescriptionParam, ref val) == FCatResult.Ok)
                    {
                        // Any non-zero attribute value marks the parameter as a description
                        // parameter.
                        isDesc = (val != 0);
                    }
                }
                return isDesc;
            }
        }
#pragma warning disable 1591
        /// <summary>
        /// Two wrappers are equal when they hold the same native handle, even if they were created
        /// separately or at different stamps.
        /// </summary>
        public override sealed bool Equals(object other)
        {
            MostFCatNodeNET fCatNode = other as MostFCatNodeNET;
            return ((fCatNode != null) && (fCatNode.mMXTNode == this.mMXTNode));
        }

        /// <summary>
        /// The value is written only on Ok, so a caller's default survives a failed read; NodeType
        /// and NodeId rely on this.
        /// </summary>
        public FCatResult GetAttrInt(FCatAttr attr, ref int value)
        {
            int val;
            FCatResult rtn = NativeMethods.gMXTGetAttrInt(mMXTNode, attr, out val);
            if (rtn == FCatResult.Ok)
                value = val;
            return rtn;
        }

        public FCatResult GetAttrString(FCatAttr attr, ref string value)
        {
            IntPtr text;
            FCatResult rtn = NativeMethods.gMXTGetAttrString(mMXTNode, attr, out text);
            if (rtn == FCatResult.Ok)
                value = Marshal.PtrToStringUTF8(text);
            return rtn;
        }

        public FCatResult GetAttrNode(FCatAttr attr, ref IFCatNode node)
        {
            ulong handle;
            FCatResult rtn = NativeMethods.gMXTGetAttrNode(mMXTNode, attr, out handle);
            if (rtn == FCatResult.Ok)
                node = new MostFCatNodeNET(handle);
            return rtn;
        }

        public FCatResult GetSubNode(FCatNodeType nodeType, FCatAttr attr, uint value, ref IFCatNode node)
        {
            ulong handle;
            FCatResult rtn = NativeMethods.gMXTGetSubNode(mMXTNode, nodeType, attr, value, out handle);
            if (rtn == FCatResult.Ok)
                node = new MostFCatNodeNET(handle);
            return rtn;
        }

        /// <summary>
        /// Leaves subNodes untouched when the native call fails.
        /// </summary>
        public FCatResult GetSubNodeList(FCatNodeType nodeType, ref IList<IFCatNode> subNodes)
        {
            IList<IFCatNode> list = new List<IFCatNode>();
            ulong handle;
            FCatResult rtn;
            // Children are requested by index, using the list length as the next index, until the
            // native call stops returning Ok. NoNode marks the normal end. Any other status is
            // passed back, and the children gathered so far are discarded.
            while ((rtn = NativeMethods.gMXTGetSubNodeAt(mMXTNode, nodeType, list.Count, out handle)) == FCatResult.Ok)
                list.Add(new MostFCatNodeNET(handle));
            if (rtn != FCatResult.NoNode)
                return rtn;
            subNodes = list;
            return FCatResult.Ok;
        }
#pragma warning restore 1591

        // This code added to correctly implement the disposable pattern.
        protected void Dispose(bool releaseManaged)
        {
            if (releaseManaged)
            {
                ReleaseManaged();
            }
        }

        private void ReleaseManaged()
        {
        }

        private FCatNodeType SubNodeType
        {
            [SuppressMessage("Microsoft.Design", "CA1062")]
            get
            {
                // Node kinds not handled in the switch keep Undefined as their child kind.
                FCatNodeType subNodeType = FCatNodeType.Undefined;
                switch (this.NodeType)
                {
                    case FCatNodeType.MostFCat:
                        {
                            subNodeType = FCatNodeType.FBlock;
                            break;
                        }

                    case FCatNodeType.FBlock:
                        {
                            subNodeType = FCatNodeType.Instance;
                            break;
                        }

                    case FCatNodeType.Instance:
                        {
                            subNodeType = FCatNodeType.Function;
                            break;
                        }

                    case FCatNodeType.Function:
                        {
                            subNodeType = FCatNodeType.Operation;
                            break;
                        }

                    case FCatNodeType.Operation:
                        {
                            subNodeType = FCatNodeType.Param;
                            break;
                        }

                    case FCatNodeType.Param:
                        {
                            // Parameters enumerate Param children again, so parameters can nest to
                            // any depth.
                            subNodeType = FCatNodeType.Param;
                            break;
                        }
                }
                return subNodeType;
            }
        }

        private ulong mMXTNode;
        // database stamp when received current node list
        uint mDatabaseStamp;
        // lazy-loading sub node cache...
        IList<IFCatNode> mSubNodeList;
#pragma warning disable 1591
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool releaseManaged) above.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
#pragma warning restore 1591
    };
}
