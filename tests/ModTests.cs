/*
 * Loads the mod through Host and checks what loading sets up: the log path, settings read from
 * config.xml with defaults when the file is missing, and one main-menu entry that opens the
 * settings screen. The settings screen edits a copy of MiniMapConfig.Instance; Save replaces the
 * instance and writes it to disk, and Cancel drops the copy. Other tests check that starting the
 * game registers the mark sprites just once, that the log file is written only while logging is
 * on, and that ShowError puts its text in a message box. Module.CurrentModule,
 * MiniMapConfig.Instance and the config file are shared state that Host.Load resets.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LPConfigView.OptionViews;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.Library;
using TaleWorlds.TwoDimension;
using Xunit;

namespace MiniMap.Tests
{
    public class LoadAndSettingsTests
    {
        /// <summary>
        /// Runs the action of the menu entry whose Id is MMConfig and expects it to push an
        /// LPConfigScreen on top.
        /// </summary>
        private static LPConfigScreen OpenSettings()
        {
            Module().GetInitialStateOptions().Single(o => o.Id == "MMConfig").DoAction();
            return Assert.IsType<LPConfigScreen>(ScreenManager.TopScreen);
        }

        /// <summary>
        /// Fully qualified because this file does not import TaleWorlds.MountAndBlade.
        /// </summary>
        private static TaleWorlds.MountAndBlade.Module Module() => TaleWorlds.MountAndBlade.Module.CurrentModule;

        [Fact]
        public void LoadSetsTheLogPathReadsTheSettingsAndAddsTheMenuEntry()
        {
            var module = Host.Load();
            // Load points the log at MBLog.txt in the mod folder. With config.xml deleted, it
            // falls back to no reversal, size 1, opacity 1, top left and logging off.
            Assert.Equal(BasePath.Name + "Modules\\MiniMap\\MBLog.txt", LPLog.LogPath);
            Assert.Equal((false, 1f, 1f, 0, false), (MiniMapConfig.Instance.MapReversal, MiniMapConfig.Instance.MapSize,
                MiniMapConfig.Instance.MapOpactiy, MiniMapConfig.Instance.MapLocation, MiniMapConfig.Instance.IsEnableLog));
            // Exactly one entry is added, with order index 8888.
            var option = Assert.Single(module.GetInitialStateOptions());
            Assert.Equal(("MMConfig", "MiniMapOption", 8888), (option.Id, option.Name.ToString(), option.OrderIndex));

            // SaveConfig writes config.xml; loading again while keeping the file reads the saved
            // values back.
            MiniMapStart.Instance.SaveConfig(new MiniMapConfig { MapSize = 1.5f, MapLocation = 2, MapReversal = true });
            Host.Load(keepConfig: true);
            Assert.Equal((true, 1.5f, 2), (MiniMapConfig.Instance.MapReversal, MiniMapConfig.Instance.MapSize, MiniMapConfig.Instance.MapLocation));
        }

        [Fact]
        public void SettingsScreenListsTheSettingsAndSavingReplacesAndWritesThem()
        {
            Host.Load();
            var before = MiniMapConfig.Instance;
            var screen = OpenSettings();
            Assert.Equal("MiniMapOption", screen.Title);
            var rows = screen.Rows.ToDictionary(r => r.Name);
            // One row for each setting, keyed by name.
            Assert.Equal(new[] { "IsEnableLog", "MapLocation", "MapOpactiy", "MapReversal", "MapSize" }, rows.Keys.OrderBy(k => k));
            Assert.Equal("Map Reversal", rows["MapReversal"].Label);
            Assert.Equal("Record the mod run log operation, \n so that when an error is encountered,\n it can be recorded and fed back to the author in time", rows["IsEnableLog"].Tooltip);
            // Size ranges from 0.1 to 2 and opacity from 0 to 1; location offers three choices,
            // indexed 0 to 2.
            Assert.Equal((0.1f, 2f), (rows["MapSize"].Min, rows["MapSize"].Max));
            Assert.Equal((0f, 1f), (rows["MapOpactiy"].Min, rows["MapOpactiy"].Max));
            Assert.Equal(new[] { "Top left corner", "Upper right corner", "Lower left quarter" }, rows["MapLocation"].Choices);

            // Set changes only the screen's copy: the instance taken before stays at size 1 until
            // Save closes the screen and installs the edited values.
            screen.Set("MapSize", "1.5");
            screen.Set("IsEnableLog", "true");
            Assert.Equal(1f, before.MapSize);
            screen.Save();
            Assert.NotSame(screen, ScreenManager.TopScreen);
            Assert.Equal((1.5f, true), (MiniMapConfig.Instance.MapSize, MiniMapConfig.Instance.IsEnableLog));

            // The saved values survive a reload from disk.
            Host.Load(keepConfig: true);
            Assert.Equal((1.5f, true), (MiniMapConfig.Instance.MapSize, MiniMapConfig.Instance.IsEnableLog));
        }

        [Fact]
        public void SettingsScreenKeepsFloatsInBoundsRefusesChoicesOutOfRangeAndCancelChangesNothing()
        {
            Host.Load();
            var before = MiniMapConfig.Instance;
            var screen = OpenSettings();
            // Floats outside their range are clamped, 5 to 2 and -1 to 0. A choice index past the
            // last one, 3 here, throws and leaves the earlier 2 in place.
            screen.Set("MapSize", "5");
            screen.Set("MapOpactiy", "-1");
            screen.Set("MapLocation", "2");
            Assert.Throws<ArgumentOutOfRangeException>(() => screen.Set("MapLocation", "3"));
            var rows = screen.Rows.ToDictionary(r => r.Name);
            Assert.Equal((2f, 0f, 2), ((float)rows["MapSize"].Value, (float)rows["MapOpactiy"].Value, (int)rows["MapLocation"].Value));

            // Cancel closes the screen, keeps the same unchanged config object, and writes no file
            // in place of the one Host.Load deleted.
            screen.Cancel();
            Assert.NotSame(screen, ScreenManager.TopScreen);
            Assert.Same(before, MiniMapConfig.Instance);
            Assert.Equal((1f, 1f, 0), (before.MapSize, before.MapOpactiy, before.MapLocation));
            Assert.False(File.Exists(Host.ConfigFile));
        }
    }

    public class SpriteTests
    {
        [Fact]
        public void GameStartRegistersEachPictureAsASpriteOncePerProcess()
        {
            // The shared started module; the first read loads the mod and starts the game.
            var module = Host.Started;
            var sprites = UIResourceManager.SpriteData;
            // The mark picture is registered as an 8 by 8 generic sprite in its own category, with
            // a single 8-pixel-wide sheet; the die picture's category has a 6 by 6 sheet.
            var mark = Assert.IsType<SpriteGeneric>(sprites.SpriteNames["AgentMark"]);
            Assert.Equal((8, 8), (mark.SpritePart.Width, mark.SpritePart.Height));
            Assert.Equal((6, 6), (sprites.SpriteCategories["AgentMarkDie"].SheetSizes[0].X, sprites.SpriteCategories["AgentMarkDie"].SheetSizes[0].Y));
            Assert.Equal(8, Assert.Single(sprites.SpriteCategories["AgentMark"].SpriteSheets).PlatformTexture.Texture.Width);

            // Starting the game a second time adds no sprite names.
            int count = sprites.SpriteNames.Count;
            module.StartGame();
            Assert.Equal(count, sprites.SpriteNames.Count);
        }
    }

    public class LogTests
    {
        [Fact]
        public void LogWritesLinesAndFullErrorsOnlyWhileEnabled()
        {
            // Logging is off after a fresh load, so building an agent writes no log file; Load has
            // deleted any older one.
            Host.Load();
            var mission = Host.StartMission();
            var player = Host.Human(new TaleWorlds.MountAndBlade.Team { IsPlayerAlly = true }, player: true);
            mission.BuildAgent(player);
            Assert.False(File.Exists(LPLog.LogPath));

            // With logging on, starting a mission records OnMissionBehaviourInitialize. An agent
            // with no team still throws, but the error is first logged with its type and stack
            // trace.
            MiniMapConfig.Instance.IsEnableLog = true;
            Host.StartMission();
            Assert.Throws<NullReferenceException>(() => mission.BuildAgent(Host.Human(team: null)));
            var log = File.ReadAllText(LPLog.LogPath);
            Assert.Contains("OnMissionBehaviourInitialize", log);
            Assert.Contains("ERROR NullReferenceException:", log);
            Assert.Contains("Stack trace:", log);
        }
    }

    public class ShowErrorTests
    {
        [Fact]
        public void ShowErrorShowsTheMessageAndTheFullExceptionText()
        {
            // ShowError blocks on a modal message box. A 200 ms timer, run by the box's message
            // loop, reads the box's title and text and then closes it, which lets ShowError
            // return.
            var exception = new InvalidOperationException("outer", new Exception("inner"));
            string title = null, text = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                // The message box is expected to be the only open form.
                var box = Application.OpenForms[0];
                title = box.Text;
                // Mono's message box keeps its text in this field.
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            MiniMapLogic.ShowError("Minimap failed", "MiniMap", exception);
            // The text is the message, a blank line, then the full exception text.
            Assert.Equal(("MiniMap", "Minimap failed\n\n" + exception.ToStringFull()), (title, text));
        }
    }
}
