/*
 * Opens each command-line path through the native FCatMngr library on channel 1, reporting
 * failures to standard error without stopping. It then calls the shared manager's changing and
 * changed notifications before walking its catalogue list. Each catalogue prints as an indented
 * tree through its sub-nodes and enum entries. With any arguments, the last path is closed and the
 * remaining count is shown.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Vector.MOST;

/// <summary>
/// Does the host's part: opens the catalogues named on the command line in the stand-in of the
/// host's native manager (stubs/), tells the shared manager, prints every tree and closes the last one.
/// </summary>
static class Program
{
    [DllImport("FCatMngr")]
    static extern FCatResult gMXTOpenFCat(string module, string path, ushort channel);

    static void Main(string[] args)
    {
        foreach (string path in args)
        {
            // The module name is passed as null.
            FCatResult rtn = gMXTOpenFCat(null, path, 1);
            if (rtn != FCatResult.Ok)
                Console.Error.WriteLine("Cannot open " + path + ": " + rtn);
        }
        IFCatManager manager = ManagerFactory.GetInstance();
        // Both notifications come before FCatList is enumerated.
        manager.OnMostFCatsChanging();
        manager.OnMostFCatsChanged();
        foreach (IFCatNode fcat in manager.FCatList)
            Print(fcat, "");
        if (args.Length > 0)
        {
            manager.CloseFCat(args[args.Length - 1], 1);
            Console.WriteLine(manager.FCatList.Count + " catalogue(s) left after closing " + args[args.Length - 1]);
        }
    }

    static void Print(IFCatNode node, string indent)
    {
        string description = node.NodeDescription;
        // Line breaks in a description are joined, so "a\r\nb" prints as " - a; b".
        Console.WriteLine("{0}{1} 0x{2:X} {3}{4}{5}{6}{7}{8}", indent, node.NodeType, node.NodeId, node.NodeName,
            description.Length > 0 ? " - " + description.Replace("\r\n", "; ") : "", node.IsMethod ? " [method]" : "",
            node.IsSignal ? " [signal]" : "", node.IsRequest ? " [request]" : "", node.IsDescriptionParam ? " [description]" : "");
        PrintAll(node.SubNodeList, indent + "  ");
        PrintAll(node.EnumList, indent + "  ");
    }

    static void PrintAll(IEnumerator nodes, string indent)
    {
        // A null enumerator prints nothing.
        while (nodes != null && nodes.MoveNext())
            Print((IFCatNode)nodes.Current, indent);
    }
}
