/*
 * Runs xUnit tests of the catalogue wrapper against the native FCatMngr library. Catalogues are
 * loaded through a direct native open on numbered channels. A manager from ManagerFactory is then
 * checked for lookups by id, tree browsing, attribute values, change events, closing and node
 * equality. A static constructor writes rules.xml once, and RuleNodes flattens its operations and
 * parameters into one indexed list that the rule tests share. Each test uses its own module name,
 * and tests that touch the shared manager refresh it and close what they opened, because tests run
 * one at a time and that manager outlives each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace Vector.MOST.Tests
{
    public class FCatTests
    {
        [DllImport("FCatMngr")]
        static extern FCatResult gMXTOpenFCat(string module, string path, ushort channel);

        /// <summary>
        /// Both files sit beside the test assembly; only Rules is written by this class.
        /// </summary>
        static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample.xml");
        static readonly string Rules = Path.Combine(AppContext.BaseDirectory, "rules.xml");

        /// <summary>
        /// Runs once before the first test touches the class, so rules.xml exists before any open.
        /// </summary>
        static FCatTests()
        {
            // Builds FBlock 0x50 with one instance and function 1. The function holds operations
            // with OpType 8, OpType 9 and no OpType; the last holds four params that vary symbol,
            // name and bit texts.
            File.WriteAllText(Rules, "<MostFCat Name='Rules'><FBlock Id='0x50'><Instance><Function Id='1'>" +
                "<Operation OpType='8'/><Operation OpType='9'/><Operation><Param ParamType='2' Name='N' ParamAddressSym='S'/>" +
                "<Param ParamType='2' Name='N'/><Param ParamType='1' BitDescTrue='on'/><Param ParamType='1' BitDescFalse='off' BitDescTrue='on'/>" +
                "</Operation></Function></Instance></FBlock></MostFCat>");
        }

        // Opens each path on its own channel, 1, 2 and so on, as the host does.
        static IFCatManager Open(string module, params string[] paths)
        {
            // The channel is pre-incremented from zero, so Open(m, Sample, Rules, Sample) loads on
            // channels 1, 2 and 3.
            ushort channel = 0;
            foreach (string path in paths)
                Assert.Equal(FCatResult.Ok, gMXTOpenFCat(module, path, ++channel));
            // The manager is created only after the opens; a later open needs OnMostFCatsChanged
            // before the manager lists it.
            return ManagerFactory.CreateInstance(module);
        }

        /// <summary>
        /// Drains a non-generic enumerator once, casting each item; an item that is not an
        /// IFCatNode throws InvalidCastException.
        /// </summary>
        static List<IFCatNode> Subs(IEnumerator nodes)
        {
            List<IFCatNode> list = new List<IFCatNode>();
            while (nodes.MoveNext())
                list.Add((IFCatNode)nodes.Current);
            return list;
        }

        static List<IFCatNode> RuleNodes(string module)
        {
            IFCatNode function = Open(module, Rules).GetFunctionNode(0x50, 0, 1);
            List<IFCatNode> nodes = Subs(function.SubNodeList);
            // The three operations take indices 0 to 2, then the params of the third operation
            // follow as 3 to 6. For example, index 6 is the bit param with both texts.
            nodes.AddRange(Subs(nodes[2].SubNodeList));
            return nodes;
        }

        [Fact]
        public void FactoryGivesSharedAndModuleManagers()
        {
            IFCatManager shared = ManagerFactory.GetInstance();
            Assert.Same(shared, ManagerFactory.GetInstance());
            Assert.Single(Open("A", Sample).FCatList);
            // Refreshing first ensures the empty list is not just a stale one; module A's
            // catalogue is not seen by the shared manager.
            shared.OnMostFCatsChanged();
            Assert.Empty(shared.FCatList);
            Assert.Empty(ManagerFactory.CreateInstance("B").FCatList);
        }

        [Fact]
        public void FCatListHoldsCataloguesInLoadOrder()
        {
            IFCatManager shared = ManagerFactory.GetInstance();
            // A null module targets the shared manager's catalogues; both files share channel 1,
            // and the open results are not checked here.
            gMXTOpenFCat(null, Sample, 1);
            gMXTOpenFCat(null, Rules, 1);
            shared.OnMostFCatsChanged();
            Assert.Equal(new[] { "Sample", "Rules" }, shared.FCatList.Select(n => n.NodeName));
            Assert.Equal(new[] { Sample, Rules }, shared.FCatList.Select(n => n.NodeFCatPath));
            Assert.All(shared.FCatList, n => Assert.Equal(FCatNodeType.MostFCat, n.NodeType));
            // Closing both keeps the shared manager empty for FactoryGivesSharedAndModuleManagers,
            // whichever runs first.
            shared.CloseFCat(Sample, 1);
            shared.CloseFCat(Rules, 1);
        }

        [Fact]
        public void FindsFBlockInstanceAndFunctionById()
        {
            IFCatManager manager = Open("Find", Sample);
            Assert.Equal("AudioAmplifier", manager.GetFBlockNode(0x22).NodeName);
            Assert.Equal("Amp", manager.GetInstanceNode(0x22, 7).NodeName);
            Assert.Equal("Mute", manager.GetFunctionNode(0x22, 1, 0x401).NodeName);
            Assert.Null(manager.GetFBlockNode(0x99));
            Assert.Null(manager.GetInstanceNode(0x99, 1));
            // FBlock 0x40 exists but holds no function 0x401, so this lookup returns null.
            Assert.Null(manager.GetFunctionNode(0x40, 1, 0x401));
            Assert.Null(ManagerFactory.CreateInstance("Empty").GetFunctionNode(0x22, 1, 0x401));
        }

        [Fact]
        public void BrowsesTreeDownToNestedParams()
        {
            IFCatNode node = Open("Browse", Sample).FCatList[0];
            FCatNodeType[] types = { FCatNodeType.FBlock, FCatNodeType.Instance, FCatNodeType.Function,
                FCatNodeType.Operation, FCatNodeType.Param, FCatNodeType.Param };
            // Always steps into the last child, six levels deep, and ends at a Param nested inside
            // another Param.
            foreach (FCatNodeType type in types)
            {
                Assert.True(node.HasSubNodes);
                node = Subs(node.SubNodeList).Last();
                Assert.Equal(type, node.NodeType);
            }
            Assert.Equal("Frequency", node.NodeName);
            Assert.False(node.HasSubNodes);

            // Opening with no paths reuses the catalogues already loaded for module Browse.
            IFCatNode fblock = Open("Browse").GetFBlockNode(0x40), instance = null, band = null;
            // The ref argument starts null and is filled only on Ok.
            Assert.Equal(FCatResult.Ok, fblock.GetAttrNode(FCatAttr.FBlockInstanceFirstRead, ref instance));
            Assert.Equal("Tuner", instance.NodeName);
            IFCatNode operation = Subs(Subs(instance.SubNodeList)[0].SubNodeList)[0];
            Assert.Equal(FCatResult.Ok, operation.GetSubNode(FCatNodeType.Param, FCatAttr.Id, 1, ref band));
            // Enum values come from EnumList, not SubNodeList.
            List<IFCatNode> values = Subs(band.EnumList);
            Assert.Equal(new[] { "FM", "AM" }, values.Select(n => n.NodeName));
            Assert.Equal(FCatNodeType.EnumValue, values[1].NodeType);
        }

        [Fact]
        public void ReadsNodeAttributes()
        {
            IFCatManager manager = Open("Read", Sample);
            IFCatNode mute = manager.GetFunctionNode(0x22, 1, 0x401), volume = manager.GetFunctionNode(0x22, 1, 0x400);
            IFCatNode operation = Subs(mute.SubNodeList)[0];
            List<IFCatNode> parameters = Subs(operation.SubNodeList);
            IFCatNode frequency = manager.GetFunctionNode(0x40, 1, 0xC01);
            // Takes the first operation of function 0xC01, then its second param (StationRecord),
            // then that param's first child.
            frequency = Subs(Subs(Subs(frequency.SubNodeList)[0].SubNodeList)[1].SubNodeList)[0];
            Assert.Equal(0x401, mute.NodeId);
            Assert.True(mute.IsMethod);
            Assert.False(volume.IsMethod);
            Assert.True(Subs(volume.SubNodeList)[0].IsRequest);
            Assert.Equal(ParameterType.Bit, parameters[0].ParamType);
            // The bit texts follow the description, each on its own CRLF line, with 0 for the
            // false text and 1 for the true text.
            Assert.Equal("Mute flags\r\n0: off\r\n1: on", parameters[0].NodeDescription);
            Assert.Equal(Sample, parameters[0].NodeFCatPath);
            Assert.False(parameters[0].IsSignal);
            Assert.True(parameters[1].IsSignal);
            Assert.Equal("Lvl", Subs(Subs(volume.SubNodeList)[1].SubNodeList)[0].SymID);
            Assert.True(frequency.IsDescriptionParam);
            Assert.False(parameters[0].IsDescriptionParam);
        }

        [Fact]
        public void ChangeRaisesEventsRebuildsAndInvalidatesNodes()
        {
            IFCatManager manager = Open("Change", Sample);
            IFCatNode before = manager.GetFBlockNode(0x22);
            List<string> heard = new List<string>();
            // Each handler records the list count when it fires. Changing therefore still sees the
            // old single catalogue, and Changed sees the rebuilt list of two.
            manager.FCatDatabaseChanging += (sender, e) => heard.Add("Changing " + manager.FCatList.Count);
            manager.FCatDatabaseChanged += (sender, e) => heard.Add("Changed " + manager.FCatList.Count);
            // Channel 2 is used because Open already loaded Sample on channel 1.
            gMXTOpenFCat("Change", Rules, 2);
            manager.OnMostFCatsChanging();
            manager.OnMostFCatsChanged();
            Assert.Equal(new[] { "Changing 1", "Changed 2" }, heard);
            Assert.NotNull(manager.GetFBlockNode(0x50));
            // Nodes taken before the change become invalid, so callers must look them up again.
            Assert.False(before.IsValid());
            Assert.True(manager.GetFBlockNode(0x22).IsValid());
        }

        [Fact]
        public void CloseDropsCatalogueOfThatChannel()
        {
            // The two Sample copies sit on channels 1 and 3, so each close names the channel to
            // pick one.
            IFCatManager manager = Open("Close", Sample, Rules, Sample);
            manager.CloseFCat(Sample, 1);
            Assert.Equal(new[] { "Rules", "Sample" }, manager.FCatList.Select(n => n.NodeName));
            manager.CloseFCat(Sample, 3);
            Assert.Single(manager.FCatList);
            Assert.Null(manager.GetFBlockNode(0x22));
        }

        [Fact]
        public void NodesOfSameNativeNodeAreEqual()
        {
            IFCatManager manager = Open("Equal", Sample);
            IFCatNode fblock = manager.GetFBlockNode(0x22);
            // A node found by id and the same node reached by browsing compare equal, even though
            // they are separate wrapper objects.
            Assert.True(fblock.Equals(Subs(manager.FCatList[0].SubNodeList)[0]));
            Assert.False(fblock.Equals(manager.GetFBlockNode(0x40)));
        }

        [Fact]
        public void NodeNamePrefersSequenceEnumNameThenSymbolThenName()
        {
            IFCatNode stations = Open("Names", Sample).GetFunctionNode(0x40, 1, 0xC01);
            stations = Subs(Subs(stations.SubNodeList)[0].SubNodeList)[1];
            Assert.Equal("StationRecord", stations.NodeName);
            List<IFCatNode> nodes = RuleNodes("Names");
            // nodes[3] has symbol S and name N, so the symbol wins; nodes[4] has only a name.
            Assert.Equal("S", nodes[3].NodeName);
            Assert.Equal("N", nodes[4].NodeName);
        }

        [Fact]
        public void NodeDescriptionAddsBitTextsOnlyWhenBothAreSet()
        {
            List<IFCatNode> nodes = RuleNodes("Bits");
            // nodes[5] has only a true text, so no bit lines are added and its description is
            // empty.
            Assert.Equal("", nodes[5].NodeDescription);
            Assert.Equal("0: off\r\n1: on", nodes[6].NodeDescription);
        }

        [Fact]
        public void IsRequestOnlyForOperationTypesBelowNine()
        {
            List<IFCatNode> nodes = RuleNodes("Requests");
            // OpType 8 counts as a request, while OpType 9 and an operation without OpType do not.
            Assert.True(nodes[0].IsRequest);
            Assert.False(nodes[1].IsRequest);
            Assert.False(nodes[2].IsRequest);
        }

        [Fact]
        public void SymIdFallsBackToName()
        {
            List<IFCatNode> nodes = RuleNodes("Symbols");
            Assert.Equal("S", nodes[3].SymID);
            Assert.Equal("N", nodes[4].SymID);
            Assert.Equal("Mute", Open("SymbolsOfSample", Sample).GetFunctionNode(0x22, 1, 0x401).SymID);
        }

        [Fact]
        public void FailedLookupsLeaveNodeNull()
        {
            IFCatNode fblock = Open("Fail", Sample).GetFBlockNode(0x22), node = null;
            // No instance has Id 9, and Name is not a node attribute, so both calls fail and the
            // ref stays null.
            Assert.NotEqual(FCatResult.Ok, fblock.GetSubNode(FCatNodeType.Instance, FCatAttr.Id, 9, ref node));
            Assert.NotEqual(FCatResult.Ok, fblock.GetAttrNode(FCatAttr.Name, ref node));
            Assert.Null(node);
        }
    }
}
