// A plain stand-in for the game engine (TaleWorlds.MountAndBlade, .Engine): only what the mod uses,
// as plain data holders, plus the host's side (loading a module, starting a game and a mission).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
        protected internal virtual void OnApplicationTick(float dt) { }
        public virtual void OnMissionBehaviourInitialize(Mission mission) { }
    }

    public class InitialStateOption
    {
        public string Id { get; }
        public TextObject Name { get; }
        public int OrderIndex { get; }
        public bool IsDisabled { get; }
        private readonly Action _action;
        public InitialStateOption(string id, TextObject name, int orderIndex, Action action, bool isDisabled)
        {
            Id = id; Name = name; OrderIndex = orderIndex; _action = action; IsDisabled = isDisabled;
        }
        public void DoAction() => _action();
    }

    public class Module
    {
        public static Module CurrentModule { get; set; } = new Module();
        private readonly List<MBSubModuleBase> _subModules = new List<MBSubModuleBase>();
        private readonly List<InitialStateOption> _options = new List<InitialStateOption>();

        public void AddInitialStateOption(InitialStateOption option) => _options.Add(option);
        public IEnumerable<InitialStateOption> GetInitialStateOptions() => _options.OrderBy(o => o.OrderIndex);

        /// <summary>Reads folder/SubModule.xml, creates each submodule and calls its OnSubModuleLoad.</summary>
        public void LoadSubModules(string moduleFolder)
        {
            foreach (var sub in XDocument.Load(moduleFolder + "SubModule.xml").Descendants("SubModule"))
            {
                var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(sub.Element("DLLName").Attribute("value").Value));
                var type = assembly.GetType(sub.Element("SubModuleClassType").Attribute("value").Value, true);
                var subModule = (MBSubModuleBase)Activator.CreateInstance(type);
                _subModules.Add(subModule);
                subModule.OnSubModuleLoad();
            }
        }

        public void StartGame()
        {
            var game = new Game();
            foreach (var sub in _subModules)
                sub.OnGameStart(game, null);
        }

        public void StartMission(Mission mission)
        {
            Mission.Current = mission;
            foreach (var sub in _subModules)
                sub.OnMissionBehaviourInitialize(mission);
        }
    }

    public class Mission
    {
        public static Mission Current { get; set; }
        public Scene Scene { get; set; }
        public Dictionary<string, List<Vec2>> Boundaries { get; } = new Dictionary<string, List<Vec2>>();
        public List<MissionBehaviour> MissionBehaviours { get; } = new List<MissionBehaviour>();
        public List<Agent> Agents { get; } = new List<Agent>();

        public void AddMissionBehaviour(MissionBehaviour behaviour)
        {
            behaviour.Mission = this;
            MissionBehaviours.Add(behaviour);
        }

        public T GetMissionBehaviour<T>() where T : MissionBehaviour => MissionBehaviours.OfType<T>().FirstOrDefault();

        public Agent BuildAgent(Agent agent)
        {
            Agents.Add(agent);
            foreach (var behaviour in MissionBehaviours.ToArray())
                behaviour.OnAgentBuild(agent, null);
            return agent;
        }

        public void Tick(float dt)
        {
            foreach (var behaviour in MissionBehaviours.ToArray())
                behaviour.OnMissionTick(dt);
        }
    }

    public abstract class MissionBehaviour
    {
        public Mission Mission { get; internal set; }
        public virtual void EarlyStart() { }
        public virtual void OnAgentBuild(Agent agent, Banner banner) { }
        public virtual void OnMissionTick(float dt) { }
    }

    public abstract class MissionLogic : MissionBehaviour { }

    public class MissionCombatantsLogic : MissionLogic { }

    public class Team
    {
        public bool IsPlayerAlly { get; set; }
    }

    public class Agent
    {
        public Vec3 Position { get; set; }
        public Team Team { get; set; }
        public bool IsHuman { get; set; }
        public bool IsMainAgent { get; set; }
        public AgentState State { get; set; } = AgentState.Active;
        public bool IsActive() => State == AgentState.Active;
    }
}

namespace TaleWorlds.MountAndBlade.View.Screen
{
    public class MissionScreen : TaleWorlds.Engine.Screens.ScreenBase { }
}

namespace TaleWorlds.Engine
{
    public class Scene { }

    public class Texture
    {
        public string Name { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>Reads the width and height from the PNG header of folder + fileName.</summary>
        public static Texture LoadTextureFromPath(string fileName, string folder)
        {
            // Unlike the engine, which loads the image itself, this stub reads only the first 24
            // bytes and does not check the PNG signature. In a PNG, width and height are the
            // big-endian integers at offsets 16 and 20, inside the IHDR chunk.
            var header = new byte[24];
            using (var file = File.OpenRead(folder + fileName))
                file.Read(header, 0, header.Length);
            int BigEndian(int at) => header[at] << 24 | header[at + 1] << 16 | header[at + 2] << 8 | header[at + 3];
            return new Texture { Name = fileName, Width = BigEndian(16), Height = BigEndian(20) };
        }
    }
}
