using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TreeTests
    {
        [Fact]
        public void SharedTreeSpendsPointsOnLinkedNodesRefundsClearsSearchesAndLoads()
        {
            string saveDir;
            double str;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                var tree = game.Get<PassiveTreeUI>();
                // The path node is reached from the start only through the strength node, which
                // the buy and refund steps below depend on.
                PassiveNodeUI strength = Node(tree.Nodes, 15144), path = Node(tree.Nodes, 8416);
                Click(strength);
                // With no points earned, a click shows this refusal and allocates nothing.
                Assert.Equal("No level points earned yet", TooltipUI.Instance.GetComponentInChildren<TooltipUIParent>(true).text.text);
                Assert.False(strength.PassiveNode.IsAllocated);

                EarnPoints(game, tree);
                var points = Points(tree);
                // The two-node purchase below needs at least two points.
                Assert.True(points >= 2);
                // The shared tree applies to every class, so its effects are read from both the
                // mage's and the warrior's units.
                str = Stat(StartingClasses.Mage, "Strength");
                var speed = Stat(StartingClasses.Warrior, "#% increased Attack Speed");

                Click(path); // two links from the start: the hovered path through the strength node is bought
                Assert.True(strength.PassiveNode.IsAllocated && path.PassiveNode.IsAllocated);
                Assert.Equal(points - 2, Points(tree));
                Assert.Equal(str + 10, Stat(StartingClasses.Mage, "Strength"));
                // Compared to three decimal places, since the node's value is a double added to
                // another double.
                Assert.Equal(speed + path.PassiveNode.GetFullValue(0), Stat(StartingClasses.Warrior, "#% increased Attack Speed"), 3);

                Click(strength); // refunds it and the path node that hangs on it
                Assert.False(strength.PassiveNode.IsAllocated || path.PassiveNode.IsAllocated);
                Assert.Equal(points, Points(tree));
                Assert.Equal(str, Stat(StartingClasses.Mage, "Strength"));
                // A refund must restore the stat exactly, not approximately.
                Assert.Equal(speed, Stat(StartingClasses.Warrior, "#% increased Attack Speed"));

                Click(strength);
                // Spends the rest on free neighbours of node 1. Capped at six clicks so a click
                // that buys nothing cannot loop forever; the next assertion needs the points gone
                // by then.
                for (var i = 0; i < 6 && Points(tree) > 0; i++) Click(tree.Nodes.First(n => n.PassiveNode.NeighborPassiveNodes.ContainsKey(1) && !n.PassiveNode.IsAllocated));
                Assert.Equal(0, Points(tree));
                Click(path); // linked to the allocated strength, but no point is left
                Assert.False(path.PassiveNode.IsAllocated);

                // An upper-case query still highlights the strength node, so matching ignores
                // case.
                tree.SearchTree("STRENGTH");
                Assert.True(Field<Image>(strength, "searchHighlight").gameObject.activeSelf);
                Assert.False(Field<Image>(path, "searchHighlight").gameObject.activeSelf);

                // Clearing waits for confirmation. Afterwards every lifetime point is spendable
                // again and only node 1 stays allocated.
                tree.OnClearTreeConfirmation();
                ConfirmationWindowUI.Instance.Confirm();
                Assert.Equal(tree.LifeTimePointsMax, Points(tree));
                Assert.DoesNotContain(tree.Nodes, n => n.PassiveNode.IsAllocated && n.PassiveNode.Id != 1);
                Assert.Equal(str, Stat(StartingClasses.Mage, "Strength"));

                // Strength and path are bought, then the second click on path refunds it, so the
                // save holds one spent point.
                Click(strength);
                Click(path);
                Click(path);
                game.Get<SaveLoadManager>().Save();
            }

            using (var again = new Game(saveDir))
            {
                var tree = again.Get<PassiveTreeUI>();
                Assert.True(Node(tree.Nodes, 15144).PassiveNode.IsAllocated);
                Assert.False(Node(tree.Nodes, 8416).PassiveNode.IsAllocated);
                Assert.Equal(tree.LifeTimePointsMax - 1, Points(tree));
                Assert.Equal(str + 10, Stat(StartingClasses.Mage, "Strength"));
            }
        }

        [Fact]
        public void ClassTreeSpendsTheClassPointsOnItsOwnUnitSwitchesClassAndLoads()
        {
            string saveDir;
            double warriorLife, assassinLife;
            int points;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                var tree = game.Get<CharacterPassiveTree>();
                PassiveNodeUI vigour = Node(tree.Nodes, 131), edge = Node(tree.Nodes, 132), assassinVigour = Node(tree.Nodes, 101);
                // The class tree is on this class before any points exist, so the click below is
                // refused.
                tree.SetClassNode(50986);
                Click(vigour);
                Assert.Equal("No level points earned yet", TooltipUI.Instance.GetComponentInChildren<TooltipUIParent>(true).text.text);
                Assert.False(vigour.PassiveNode.IsAllocated);

                EarnPoints(game, game.Get<PassiveTreeUI>());
                warriorLife = Stat(StartingClasses.Warrior, "+# to maximum Life");
                assassinLife = Stat(StartingClasses.Assassin, "+# to maximum Life");
                // Selected again after earning points so that the label read by Points shows the
                // new count.
                tree.SetClassNode(50986);
                points = Points(tree);
                Assert.True(points >= 2);

                Click(assassinVigour); // another class's node: no link to the warrior's tree
                Assert.False(assassinVigour.PassiveNode.IsAllocated);
                Assert.Equal(points, Points(tree));

                Click(edge);
                Assert.True(vigour.PassiveNode.IsAllocated && edge.PassiveNode.IsAllocated);
                Assert.Equal(points - 2, Points(tree));
                Assert.Equal(warriorLife + 10, Stat(StartingClasses.Warrior, "+# to maximum Life"));
                // A class tree's nodes change only its own class's unit.
                Assert.Equal(assassinLife, Stat(StartingClasses.Assassin, "+# to maximum Life"));

                Click(vigour);
                Assert.False(vigour.PassiveNode.IsAllocated || edge.PassiveNode.IsAllocated);
                Assert.Equal(points, Points(tree));
                Assert.Equal(warriorLife, Stat(StartingClasses.Warrior, "+# to maximum Life"));

                tree.SearchTree("life");
                Assert.True(Field<Image>(vigour, "searchHighlight").gameObject.activeSelf);
                Assert.False(Field<Image>(edge, "searchHighlight").gameObject.activeSelf);

                tree.SetClassNode(44683);
                var assassinPoints = Points(tree);
                // With one assassin point only node 101 is bought and the label shows 0. With two
                // or more points, both nodes are bought.
                Click(Node(tree.Nodes, 102)); // two links away: bought as far as the points go
                Assert.Equal(System.Math.Max(0, assassinPoints - 2), Points(tree));
                Assert.True(assassinVigour.PassiveNode.IsAllocated);
                Assert.Equal(assassinPoints >= 2, Node(tree.Nodes, 102).PassiveNode.IsAllocated);
                Assert.Equal(assassinLife + 10, Stat(StartingClasses.Assassin, "+# to maximum Life"));
                Assert.Equal(warriorLife, Stat(StartingClasses.Warrior, "+# to maximum Life"));

                tree.OnClearTreeConfirmation();
                ConfirmationWindowUI.Instance.Confirm();
                // Clearing the assassin tree returns only its own points, as many as before the
                // purchase.
                Assert.Equal(assassinPoints, Points(tree));
                Assert.Equal(assassinLife, Stat(StartingClasses.Assassin, "+# to maximum Life"));

                tree.SetClassNode(50986);
                Click(vigour);
                game.Get<SaveLoadManager>().Save();
            }

            using (var again = new Game(saveDir))
            {
                var tree = again.Get<CharacterPassiveTree>();
                tree.SetClassNode(50986);
                Assert.True(Node(tree.Nodes, 131).PassiveNode.IsAllocated);
                // One point stays spent on the vigour node bought before saving.
                Assert.Equal(points - 1, Points(tree));
                Assert.Equal(warriorLife + 10, Stat(StartingClasses.Warrior, "+# to maximum Life"));
                Assert.Equal(assassinLife, Stat(StartingClasses.Assassin, "+# to maximum Life"));
            }
        }

        [Fact]
        public void RandomModeSpendsTheLevelPointsByItself()
        {
            string saveDir;
            List<PassiveNodeUI> picked;
            using (var game = new Game())
            {
                saveDir = game.SaveDir;
                var tree = game.Get<PassiveTreeUI>();
                tree.RunModeSelection((int)RunMode.Random);
                tree.PrepareRun();
                // Plays in steps of five, for at most 600, until the first global level up is
                // logged.
                for (var t = 0; t < 600 && !game.Logged("Global Level up!"); t += 5) game.Play(5);

                Assert.True(tree.LifeTimePoints > 0);
                // Random mode spends every earned point without any clicks.
                Assert.Equal(0, Points(tree));
                picked = Picked(tree);
                Assert.NotEmpty(picked);
                // Each pick touches node 1 or another allocated node, so the random picks stay
                // connected.
                Assert.All(picked, n => Assert.Contains(n.PassiveNode.NeighborPassiveNodes.Values, l => l.Id == 1 || l.IsAllocated));
                game.Get<SaveLoadManager>().Save();
            }

            // the save loads the same picks and points, and picks nothing more
            using (var again = new Game(saveDir))
            {
                var tree = again.Get<PassiveTreeUI>();
                Assert.Equal(0, Points(tree));
                // Compared as sorted ids, since the node order need not match.
                Assert.Equal(picked.Select(n => n.PassiveNode.Id).Order(), Picked(tree).Select(n => n.PassiveNode.Id).Order());
            }

            // Root nodes and node 1 are left out so the list holds only the nodes the mode picked.
            static List<PassiveNodeUI> Picked(PassiveTreeUI tree) =>
                tree.Nodes.Where(n => n.PassiveNode.IsAllocated && !n.PassiveNode.IsRootNode && n.PassiveNode.Id != 1).ToList();
        }

        [Fact]
        public void ChosenClassesAreTheOnesThatRun()
        {
            using var game = new Game();
            var setup = game.Get<SetupRunController>();
            var tree = game.Get<PassiveTreeUI>();
            var start = Field<Button>(tree, "startRunButton");
            setup.SetClassAsPlayable((int)StartingClasses.Warrior);
            // Only the mage runs after these two calls, so the warrior call leaves no class chosen
            // and the start button disabled.
            Assert.False(start.interactable);
            setup.SetClassAsPlayable((int)StartingClasses.Mage);
            Assert.True(start.interactable);

            tree.PrepareRun();
            game.Play(1);
            Assert.True(Unit(StartingClasses.Mage).gameObject.activeSelf);
            Assert.False(Unit(StartingClasses.Warrior).gameObject.activeSelf);
        }

        [Fact]
        public void ANodeHoveredAfterATimedRefusalKeepsItsTooltipUp()
        {
            using var game = new Game();
            var tree = game.Get<PassiveTreeUI>();
            Node(tree.Nodes, 15144).OnClick();
            Assert.Equal("No level points earned yet", Game.Tooltip());
            // Lets the refusal's timer run partway before another node is hovered.
            game.Play(1);
            var path = Node(tree.Nodes, 8416);
            path.GetComponent<MouseEnterExitEvents>().OnPointerEnter(null);
            // When the refusal's timer runs out, it must not hide the tooltip of the node still
            // hovered.
            game.Play(3);
            Assert.True(TooltipUI.Instance.gameObject.activeSelf);
            Assert.Equal(path.PassiveNode.TooltipInfo(), Game.Tooltip());
        }

        [Fact]
        public void APassiveAttributeWithNoStatDefinitionOfItsOwnLoads()
        {
            // The first Game loads the shared game data. The attribute is added to that data
            // before the next Game reads it.
            new Game().Dispose(); // the game data, loaded once
            var attributes = Host.Scene.Data.Nodes.First(n => n.Id == 15144).AttributeName;
            attributes.Add("Test Attribute");
            try
            {
                using var game = new Game();
                // An attribute with no stat definition of its own loads as a zero stat.
                Assert.Equal(0, Stat(StartingClasses.Warrior, "Test Attribute"));
            }
            finally
            {
                // Removed again so the change to the shared data does not reach other tests.
                attributes.Remove("Test Attribute");
            }
        }

        /// <summary>
        /// Plays a classic run until a global level up, then ends it and confirms so the earned
        /// points reach the trees.
        /// </summary>
        private static void EarnPoints(Game game, PassiveTreeUI tree)
        {
            tree.RunModeSelection((int)RunMode.Classic);
            tree.PrepareRun();
            for (var t = 0; t < 600 && !game.Logged("Global Level up!"); t += 5) game.Play(5);
            game.Get<HudManager>().EndRun();
            ConfirmationWindowUI.Instance.Confirm();
            game.Play(1);
        }

        /// <summary>Hovers the node, clicks it and confirms, as the player does.</summary>
        private static void Click(PassiveNodeUI node)
        {
            var pointer = node.GetComponent<MouseEnterExitEvents>();
            // Hovering first matters, because a click buys the hovered path and not only the
            // clicked node.
            pointer.OnPointerEnter(null);
            node.OnClick();
            // Some clicks ask for confirmation and some do not, so this confirms only when asked.
            if (ConfirmationWindowUI.Instance.IsConfirmationUp) ConfirmationWindowUI.Instance.Confirm();
            // The pointer leaves so hover state does not carry into the next click.
            pointer.OnPointerExit(null);
        }

        private static PassiveNodeUI Node(IEnumerable<PassiveNodeUI> nodes, int id) => nodes.First(n => n.PassiveNode.Id == id);

        /// <summary>
        /// First throws when no TeamA unit of that class is in the scene.
        /// </summary>
        private static UnitComponentManager Unit(StartingClasses cls) =>
            Engine.SceneObjects.Select(o => o.GetComponent<UnitComponentManager>())
                .First(u => u != null && u.CompareTag("TeamA") && u.UnitSo.StartingClasses == cls);

        private static double Stat(StartingClasses cls, string stat) => Unit(cls).StatController.StatsDict[stat].value;

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, and the
        /// call then throws.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>The spendable points that the tree's "Level Points: x / y" label shows.</summary>
        private static int Points(Component tree) =>
            int.Parse(Field<TextMeshProUGUI>(tree, "allocationCount").text.Split(':', '/')[1]);
    }
}
