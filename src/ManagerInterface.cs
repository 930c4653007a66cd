/*
 * Declares the contracts for browsing a function catalog database. IFCatNode exposes one node's
 * attributes, its kind and its child nodes. IFCatManager holds the loaded catalogs, looks up
 * FBlock, instance and function nodes by numeric ID, and raises events before and after the
 * database changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace Vector.MOST
{
#pragma warning disable 1591
    public interface IFCatNode
    {
        bool IsValid();

        bool HasSubNodes { get; }
        System.Collections.IEnumerator SubNodeList { get; }
        System.Collections.IEnumerator EnumList { get; }
        FCatNodeType NodeType { get; }
        ParameterType ParamType { get; }
        String NodeName { get; }
        int NodeId { get; }
        String NodeDescription { get; }
        String NodeFCatPath { get; }
        String SymID { get; }

        bool IsMethod { get; }
        bool IsSignal { get; }
        bool IsRequest { get; }
        bool IsDescriptionParam { get; }

        /// <summary>
        /// Both return an FCatResult status, and the shown implementation writes the node reference
        /// only when the status is Ok.
        /// </summary>
        FCatResult GetAttrNode(FCatAttr attr, ref IFCatNode node);
        FCatResult GetSubNode(FCatNodeType nodeType, FCatAttr attr, uint value, ref IFCatNode node);
    };
#pragma warning restore 1591


    public interface IFCatManager
    {
        IList<IFCatNode> FCatList { get; }
        IFCatNode GetFBlockNode(uint fblIdAll);
        IFCatNode GetInstanceNode(uint fblockID, uint instID);
        IFCatNode GetFunctionNode(uint fblockID, uint instID, uint functionID);

        event EventHandler FCatDatabaseChanging;
        event EventHandler FCatDatabaseChanged;

        /// <summary>
        /// Callers invoke these to fire FCatDatabaseChanging and FCatDatabaseChanged. In the shown
        /// implementation the second one also reloads the catalog list before it fires.
        /// </summary>
        void OnMostFCatsChanging();
        void OnMostFCatsChanged();

        void CloseFCat(String fcatPath, Int32 channel);
    };
}
