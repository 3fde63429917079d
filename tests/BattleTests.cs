using System.Linq;
using MiniMap.View;
using MiniMap.Widgets;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace MiniMap.Tests
{
    public class BattleTests
    {
        private readonly Team _allies = new Team { IsPlayerAlly = true };
        private readonly Team _enemies = new Team { IsPlayerAlly = false };

        public BattleTests()
        {
            MiniMapConfig.Instance = new MiniMapConfig();
        }

        private static MiniMapView View(Mission mission) => mission.GetMissionBehaviour<MiniMapLogic>().MiniMapView;

        private static void Frame(Mission mission, params InputKey[] keys)
        {
            Input.PressedKeys.UnionWith(keys);
            mission.Tick(0.016f);
            Input.PressedKeys.Clear();
        }

        [Fact]
        public void OnlyMissionsWithASceneAndACombatantsLogicGetTheMinimap()
        {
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
            mission.BuildAgent(new Agent { IsHuman = false, Team = _enemies });
            mission.BuildAgent(player);

            var marks = View(mission).AgentMarkList;
            Assert.Equal(3, marks.Count);
            Assert.Equal(new[] { new Color(0, 0.5f, 0.7f, 1f), new Color(0.3f, 0.86f, 0.35f, 1f), new Color(1, 0f, 0, 1f) }, marks.Select(m => m.GlobalColor));
            Assert.Equal(new[] { true, false, false }, marks.Select(m => m.Uppermost));
        }

        [Fact]
        public void EachFrameMarksFollowTheirAgentsChangeSideAndStayWhenDead()
        {
            var mission = Host.StartMission();
            var agent = mission.BuildAgent(Host.Human(_allies, 117.5f, 60));
            var mark = View(mission).AgentMarkList.Single();

            Frame(mission);
            Assert.Equal((-20f, 20f), (mark.XOffset, mark.YOffset));

            MiniMapConfig.Instance.MapReversal = true;
            MiniMapConfig.Instance.MapSize = 0.5f;
            agent.Team = _enemies;
            Frame(mission);
            Assert.Equal((10f, 10f), (mark.XOffset, mark.YOffset));
            Assert.Equal(new Color(1, 0f, 0, 1f), mark.GlobalColor);

            Frame(mission, InputKey.M);
            Assert.False(View(mission).IsEnabled);
            agent.Position = new Vec3(107.5f, 50);
            Frame(mission);
            Assert.Equal((10f, 10f), (mark.XOffset, mark.YOffset));

            Frame(mission, InputKey.M);
            agent.State = AgentState.Killed;
            Frame(mission);
            Assert.Same(mark, View(mission).AgentMarkList.Single());
            Assert.Equal((MarkState.Die, new Color(0.9f, 0.4f, 0.5f)), (mark.State, mark.GlobalColor));
        }
    }
}
