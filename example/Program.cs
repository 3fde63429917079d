// The example host: plays the game's part on the stand-in engine (stubs/TaleWorlds), so that the mod
// can be started and used. It reads commands from standard input, one a line, and prints what a
// player would see. Its output folder is the game folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LPConfigView.OptionViews;
using MiniMap.Widgets;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Screen;
using TaleWorlds.TwoDimension;

namespace MiniMapHost
{
    internal static class Program
    {
        /// <summary>
        /// Two shared teams: the agent and side commands point agents at one of these two objects,
        /// so an agent is either on the player's side or against it.
        /// </summary>
        private static readonly Team Allies = new Team { IsPlayerAlly = true };
        private static readonly Team Enemies = new Team { IsPlayerAlly = false };
        /// <summary>
        /// Agents in the order the agent command made them. An agent's number in move, kill and
        /// side is its index here, and StartMission clears the list, so numbers restart at 0 for
        /// each mission.
        /// </summary>
        private static readonly List<Agent> Agents = new List<Agent>();
        /// <summary>
        /// Null until the first battle or mission command, so Mission() refuses the agent and tick
        /// commands before that.
        /// </summary>
        private static Mission _mission;

        private static void Main()
        {
            // Loads the mod from Modules/MiniMap/ under the game folder, which must hold
            // SubModule.xml. Each submodule's OnSubModuleLoad runs here, before any command is
            // read.
            Module.CurrentModule.LoadSubModules(BasePath.Name + "Modules/MiniMap/");
            Console.WriteLine("MiniMap loaded. Commands: menu, select ID, set NAME VALUE, save, cancel, start, battle X,Y ..., " +
                "mission X,Y ..., agent player|ally|enemy|mount X Y, move N X Y, kill N, side N ally|enemy, key M, tick");
            string line;
            // ReadLine gives null at the end of input, which ends the loop and the program.
            while ((line = Console.ReadLine()) != null)
            {
                // Splits on spaces only and drops empty entries, so several spaces between words
                // are fine, but a tab stays inside a word.
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // A blank line gives no words and is skipped.
                    if (words.Length > 0)
                        Run(words[0], words.Skip(1).ToArray());
                }
                catch (Exception ex)
                {
                    // Any failing command, such as a bad number or a missing argument, prints only
                    // the first line of its message, and the loop goes on with the next command.
                    Console.WriteLine("error: " + ex.Message.Split('\n')[0]);
                }
            }
        }

        private static void Run(string command, string[] args)
        {
            switch (command)
            {
                case "menu":
                    // Options come back sorted by their OrderIndex.
                    foreach (var option in Module.CurrentModule.GetInitialStateOptions())
                        Console.WriteLine($"{option.Id}: {option.Name}");
                    break;
                case "select":
                    // Single throws when no option, or more than one, has that id, and the catch
                    // in Main reports it.
                    Module.CurrentModule.GetInitialStateOptions().Single(o => o.Id == args[0]).DoAction();
                    PrintScreen();
                    break;
                case "set":
                    // Changes only the settings screen's working copy, and nothing is kept until
                    // save. The reprint shows the stored value, for example a float after it is
                    // clamped to its bounds.
                    Settings().Set(args[0], args[1]);
                    PrintScreen();
                    break;
                case "save":
                    Settings().Save();
                    Console.WriteLine("saved; left the settings screen");
                    break;
                case "cancel":
                    Settings().Cancel();
                    Console.WriteLine("left the settings screen without saving");
                    break;
                case "start":
                    Module.CurrentModule.StartGame();
                    // Lists the sprites registered by the time the game starts. Only SpriteGeneric
                    // entries are printed, with the size of their sprite part.
                    foreach (var sprite in UIResourceManager.SpriteData.SpriteNames.Values.OfType<SpriteGeneric>())
                        Console.WriteLine($"sprite {sprite.Name}: {sprite.SpritePart.Width} x {sprite.SpritePart.Height}");
                    break;
                case "battle":
                case "mission":
                    // battle adds a MissionCombatantsLogic before the mod sees the mission;
                    // mission does not.
                    StartMission(command == "battle", args);
                    break;
                case "agent":
                    if (!new[] { "player", "ally", "enemy", "mount" }.Contains(args[0]))
                        throw new ArgumentException("unknown agent kind " + args[0]);
                    // mount is the only non-human kind and player the only main agent. Every kind
                    // but enemy joins Allies, so a mount starts on the allied side.
                    var agent = new Agent { IsHuman = args[0] != "mount", IsMainAgent = args[0] == "player", Team = args[0] == "enemy" ? Enemies : Allies };
                    agent.Position = new Vec3(Number(args[1]), Number(args[2]));
                    Agents.Add(agent);
                    // The agent goes into the host list first, so the number printed next matches
                    // it. The mission then calls each behaviour's OnAgentBuild.
                    Mission().BuildAgent(agent);
                    Console.WriteLine($"agent {Agents.Count - 1}");
                    break;
                case "move":
                    // Only x and y come from the command; Vec3 fills z with 0 and w with -1.
                    Agent(args[0]).Position = new Vec3(Number(args[1]), Number(args[2]));
                    break;
                case "kill":
                    // The agent stays in both lists and only its state changes, so IsActive turns
                    // false.
                    Agent(args[0]).State = AgentState.Killed;
                    break;
                case "side":
                    // Any word but ally or enemy throws, and the agent keeps its team.
                    Agent(args[0]).Team = args[1] == "ally" ? Allies : args[1] == "enemy" ? Enemies : throw new ArgumentException("unknown side " + args[1]);
                    break;
                case "key":
                    // A key stays pressed until the next tick clears it, so naming it twice before
                    // one tick counts as one press. Enum.Parse throws on a name InputKey lacks.
                    Input.PressedKeys.Add((InputKey)Enum.Parse(typeof(InputKey), args[0]));
                    break;
                case "tick":
                    // One frame of 0.016 seconds: mission behaviours tick before the top screen's
                    // widgets get their late update. The keys are cleared only after both, so both
                    // see this frame's keys.
                    Mission().Tick(0.016f);
                    ScreenManager.Update(0.016f);
                    Input.PressedKeys.Clear();
                    PrintMap();
                    break;
                default:
                    throw new ArgumentException("unknown command " + command);
            }
        }

        /// <summary>
        /// The invariant culture keeps '.' as the decimal point whatever the machine's locale.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static Mission Mission() => _mission ?? throw new InvalidOperationException("no mission: start one with battle or mission");

        /// <summary>
        /// Accepts only an index the agent command has handed out; anything else, text included,
        /// throws.
        /// </summary>
        private static Agent Agent(string number) =>
            int.TryParse(number, out var n) && n >= 0 && n < Agents.Count ? Agents[n] : throw new ArgumentException("no agent " + number);

        /// <summary>
        /// The settings screen has to be on top, so set, save and cancel fail once save or cancel
        /// has popped it.
        /// </summary>
        private static LPConfigScreen Settings() =>
            ScreenManager.TopScreen as LPConfigScreen ?? throw new InvalidOperationException("not on the settings screen");

        private static void PrintScreen()
        {
            var screen = Settings();
            Console.WriteLine(screen.Title);
            foreach (var row in screen.Rows)
            {
                // An int setting shows its choices numbered from 0, the numbers set accepts. A
                // float shows its bounds, and a bool shows no range.
                string range = row.Choices != null ? " [" + string.Join(", ", row.Choices.Select((c, i) => $"{i}: {c}")) + "]"
                    : row.Value is float ? $" ({row.Min} to {row.Max})" : "";
                Console.WriteLine($"  {row.Name} \"{row.Label}\" = {row.Value}{range}");
                // Line breaks are removed so each tooltip stays on one output line.
                Console.WriteLine("      " + row.Tooltip.Replace("\n", ""));
            }
        }

        private static void StartMission(bool combatants, string[] points)
        {
            // A new mission started while one is shown replaces its screen rather than stacking
            // another.
            if (ScreenManager.TopScreen is MissionScreen)
                ScreenManager.PopScreen();
            ScreenManager.PushScreen(new MissionScreen());
            _mission = new Mission { Scene = new Scene() };
            // Each argument is an x,y pair, and together the pairs form the Default boundary, so
            // battle 0,0 100,0 100,100 gives three points. A pair without a comma throws here,
            // before the mod sees the mission.
            _mission.Boundaries["Default"] = points.Select(p => p.Split(',')).Select(p => new Vec2(Number(p[0]), Number(p[1]))).ToList();
            if (combatants)
                _mission.AddMissionBehaviour(new MissionCombatantsLogic());
            Agents.Clear();
            // The submodules get OnMissionBehaviourInitialize only now, after the boundary and any
            // combatants logic are set.
            Module.CurrentModule.StartMission(_mission);
            Console.WriteLine("mission behaviours: " + string.Join(", ", _mission.MissionBehaviours.Select(b => b.GetType().Name)));
        }

        private static void PrintMap()
        {
            // The map is the root widget of the first movie found in the top screen's Gauntlet
            // layers. If there is none, for example before the mod has loaded its movie, it prints
            // no map.
            var map = ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().SelectMany(l => l.Movies).FirstOrDefault()?.RootWidget;
            if (map == null)
            {
                Console.WriteLine("no map");
                return;
            }
            Console.WriteLine($"map {(map.IsVisible ? "shown" : "hidden")}, {map.HorizontalAlignment} {map.VerticalAlignment}, " +
                $"opacity {map.Brush.GlobalAlphaFactor}, {map.SuggestedWidth} x {map.SuggestedHeight}");
            // Marks sit three levels down, as the children of the root's first child's first
            // child. The cast throws if any of them is not an AgentMarkWidget.
            foreach (AgentMarkWidget mark in map.Children[0].Children[0].Children)
                Console.WriteLine($"  mark {mark.GetSiblingIndex()}: offset ({mark.PositionXOffset}, {mark.PositionYOffset}), colour {mark.Color}, " +
                    $"{mark.AgnetMarkState}, sprite {mark.Sprite?.Name}, {mark.SuggestedWidth} x {mark.SuggestedHeight}");
        }
    }
}
