using System.Collections.Generic;
using System.IO;
using TaleWorlds.Engine;
using TaleWorlds.Engine.Screens;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Screen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiniMap.Tests
{
    /// <summary>Plays the game's part on the stand-in engine; the test output folder is the game folder.</summary>
    internal static class Host
    {
        public static readonly string ModFolder = BasePath.Name + "Modules/MiniMap/";
        public static readonly string ConfigFile = ModFolder + "config.xml";
        private static Module _started;

        /// <summary>Loads the mod as the game does, into a new module; without config.xml unless kept.</summary>
        public static Module Load(bool keepConfig = false)
        {
            if (!keepConfig)
                File.Delete(ConfigFile);
            File.Delete(ModFolder + "MBLog.txt");
            Module.CurrentModule = new Module();
            Module.CurrentModule.LoadSubModules(ModFolder);
            return Module.CurrentModule;
        }

        /// <summary>One loaded mod with its game started, shared: sprites are registered once per process.</summary>
        public static Module Started
        {
            get
            {
                if (_started == null)
                {
                    _started = Load();
                    _started.StartGame();
                }
                return _started;
            }
        }

        /// <summary>A mission on a mission screen, with a scene and a 215 x 100 boundary box centred on (107.5, 50).</summary>
        public static Mission StartMission(bool combatants = true, bool scene = true)
        {
            ScreenManager.PushScreen(new MissionScreen());
            var mission = new Mission { Scene = scene ? new Scene() : null };
            mission.Boundaries["Default"] = new List<Vec2> { new Vec2(0, 0), new Vec2(215, 0), new Vec2(215, 100), new Vec2(0, 100) };
            if (combatants)
                mission.AddMissionBehaviour(new MissionCombatantsLogic());
            Started.StartMission(mission);
            return mission;
        }

        public static Agent Human(Team team, float x = 107.5f, float y = 50, bool player = false) =>
            new Agent { IsHuman = true, IsMainAgent = player, Team = team, Position = new Vec3(x, y) };
    }
}
