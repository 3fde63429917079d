/*
 * Drives missions built by Host and checks the minimap they get. Each test starts a mission, adds
 * agents, and advances it with Frame, which holds the given keys down for exactly one mission tick
 * and screen update. It then checks either the view's AgentMarkList or the Gauntlet widget tree
 * under the panel. MiniMapConfig.Instance is static and shared between tests, so every test starts
 * from a new default instance, and tests run one at a time.
 */
using System.Linq;
using MiniMap.View;
using MiniMap.Widgets;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace MiniMap.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// The player's side and the opposing side; agents built on _enemies are expected to get
        /// the red mark colour.
        /// </summary>
        private readonly Team _allies = new Team { IsPlayerAlly = true };
        private readonly Team _enemies = new Team { IsPlayerAlly = false };

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a default config
        /// even if an earlier test changed the shared static instance.
        /// </summary>
        public BattleTests()
        {
            MiniMapConfig.Instance = new MiniMapConfig();
        }

        private static MiniMapView View(Mission mission) => mission.GetMissionBehaviour<MiniMapLogic>().MiniMapView;

        /// <summary>
        /// Runs one 16 ms frame: the keys count as pressed during both the mission tick and the
        /// screen update, then are released, so a key such as M acts as a single press.
        /// </summary>
        private static void Frame(Mission mission, params InputKey[] keys)
        {
            Input.PressedKeys.UnionWith(keys);
            mission.Tick(0.016f);
            ScreenManager.Update(0.016f);
            Input.PressedKeys.Clear();
        }

        /// <summary>
        /// Single throws unless the top screen has exactly one layer, a Gauntlet layer, holding
        /// exactly one movie.
        /// </summary>
        private static Widget Panel() => ((GauntletLayer)ScreenManager.TopScreen.Layers.Single()).Movies.Single().RootWidget;

        [Fact]
        public void OnlyMissionsWithASceneAndACombatantsLogicGetTheMinimap()
        {
            // The logic is added only when the mission has both a scene and a
            // MissionCombatantsLogic; removing either leaves no minimap.
            Assert.Single(Host.StartMission().MissionBehaviours.OfType<MiniMapLogic>());
            Assert.Empty(Host.StartMission(combatants: false).MissionBehaviours.OfType<MiniMapLogic>());
            Assert.Empty(Host.StartMission(scene: false).MissionBehaviours.OfType<MiniMapLogic>());
        }

        [Fact]
        public void EachHumanGetsOneMarkColouredByItsSideWithThePlayerUppermost()
        {
            var mission = Host.StartMission();
            var player = mission.BuildAgent(Host.Human(_allies, player: true));
            mission.BuildAgent(Host.Human(_allies));
            mission.BuildAgent(Host.Human(_enemies));
            // A non-human agent gets no mark, and building the player a second time adds no second
            // mark, so three humans give three marks.
            mission.BuildAgent(new Agent { IsHuman = false, Team = _enemies });
            mission.BuildAgent(player);

            var marks = View(mission).AgentMarkList;
            Assert.Equal(3, marks.Count);
            // The player's mark comes first with its own colour, then the ally in green and the
            // enemy in red; only the player's mark is uppermost.
            Assert.Equal(new[] { new Color(0, 0.5f, 0.7f, 1f), new Color(0.3f, 0.86f, 0.35f, 1f), new Color(1, 0f, 0, 1f) }, marks.Select(m => m.GlobalColor));
            Assert.Equal(new[] { true, false, false }, marks.Select(m => m.Uppermost));
        }

        [Fact]
        public void EachFrameMarksFollowTheirAgentsChangeSideAndStayWhenDead()
        {
            var mission = Host.StartMission();
            var agent = mission.BuildAgent(Host.Human(_allies, 117.5f, 60));
            var mark = View(mission).AgentMarkList.Single();

            // The agent is 10 units from the boundary centre (107.5, 50) on each axis, which at
            // default size is expected to show as (-20, 20).
            Frame(mission);
            Assert.Equal((-20f, 20f), (mark.XOffset, mark.YOffset));

            // Config changes and a side change take effect on the next frame. Half size with
            // reversal turns (-20, 20) into (10, 10), so only the x sign flips, and the colour
            // becomes the enemy red.
            MiniMapConfig.Instance.MapReversal = true;
            MiniMapConfig.Instance.MapSize = 0.5f;
            agent.Team = _enemies;
            Frame(mission);
            Assert.Equal((10f, 10f), (mark.XOffset, mark.YOffset));
            Assert.Equal(new Color(1, 0f, 0, 1f), mark.GlobalColor);

            // M switches the minimap off; while it is off, moving the agent back to the centre
            // leaves the offsets unchanged, so marks are not updated.
            Frame(mission, InputKey.M);
            Assert.False(View(mission).IsEnabled);
            agent.Position = new Vec3(107.5f, 50);
            Frame(mission);
            Assert.Equal((10f, 10f), (mark.XOffset, mark.YOffset));

            // A second M switches it back on. A killed agent keeps the same mark object, switched
            // to the Die state and its own colour, rather than losing it.
            Frame(mission, InputKey.M);
            agent.State = AgentState.Killed;
            Frame(mission);
            Assert.Same(mark, View(mission).AgentMarkList.Single());
            Assert.Equal((MarkState.Die, new Color(0.9f, 0.4f, 0.5f)), (mark.State, mark.GlobalColor));
        }
    
        [Fact]
        public void MapPanelIsSizedFromTheBoundariesAndFollowsLocationAndOpacity()
        {
            var mission = Host.StartMission();
            mission.BuildAgent(Host.Human(_allies, player: true));
            var panel = Assert.IsType<MiniMapWidget>(Panel());
            Frame(mission);
            // From the 215 by 100 boundary the panel is 440 by 210 with a 420-wide map inside; the
            // defaults are the top left and full opacity.
            Assert.Equal((true, 440f, 210f, 420f), (panel.IsVisible, panel.SuggestedWidth, panel.SuggestedHeight, panel.Children[0].SuggestedWidth));
            Assert.Equal((HorizontalAlignment.Left, VerticalAlignment.Top, 1f), (panel.HorizontalAlignment, panel.VerticalAlignment, panel.Brush.GlobalAlphaFactor));

            // Replacing the whole config instance also takes effect on the next frame, so the
            // panel follows MiniMapConfig.Instance as it is now; location 1 is the top right.
            MiniMapConfig.Instance = new MiniMapConfig { MapLocation = 1, MapOpactiy = 0.5f };
            Frame(mission);
            Assert.Equal((HorizontalAlignment.Right, VerticalAlignment.Top, 0.5f), (panel.HorizontalAlignment, panel.VerticalAlignment, panel.Brush.GlobalAlphaFactor));
            // Location 2 moves the panel to the bottom left, and M hides the panel itself.
            MiniMapConfig.Instance.MapLocation = 2;
            Frame(mission, InputKey.M);
            Assert.Equal((false, HorizontalAlignment.Left, VerticalAlignment.Bottom), (panel.IsVisible, panel.HorizontalAlignment, panel.VerticalAlignment));
        }

        [Fact]
        public void PlayersMarkIsLargerAndLastAndADeadMarkShowsItsDieSpriteFirst()
        {
            var mission = Host.StartMission();
            mission.BuildAgent(Host.Human(_allies, player: true));
            mission.BuildAgent(Host.Human(_enemies, 117.5f, 60));
            var dying = mission.BuildAgent(Host.Human(_enemies));
            Frame(mission);
            // Mark widgets sit two levels below the panel root. They keep build order except the
            // player's, which is moved last, is 10 pixels wide against 6 for the others, and is
            // uppermost.
            var marks = Panel().Children[0].Children[0].Children.Cast<AgentMarkWidget>().ToArray();
            Assert.Equal(new[] { 6f, 6f, 10f }, marks.Select(m => m.SuggestedWidth));
            Assert.Equal((10f, true), (marks[2].SuggestedHeight, marks[2].IsUppermost));
            Assert.Equal((-20f, 20f, new Color(1, 0f, 0, 1f), "AgentMark"), (marks[0].PositionXOffset, marks[0].PositionYOffset, marks[0].Color, marks[0].Sprite.Name));

            // Once the agent is killed, its mark widget moves to the front of the list, before the
            // living ones, and its sprite switches to the die picture.
            dying.State = AgentState.Killed;
            Frame(mission);
            Assert.Same(marks[1], Panel().Children[0].Children[0].Children[0]);
            Assert.Equal((MarkState.Die, "AgentMarkDie"), (marks[1].AgnetMarkState, marks[1].Sprite.Name));
        }
    }
}
