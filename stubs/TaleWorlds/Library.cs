// A plain stand-in for the game engine (TaleWorlds.Library, .Localization, .InputSystem, .Core):
// only what the mod uses, as plain data holders, plus the host's side.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TaleWorlds.Library
{
    public static class BasePath
    {
        /// <summary>The game folder, ending in '/'; by default the folder the program runs from.</summary>
        public static string Name { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/";
    }

    public struct Vec2
    {
        public float x, y;
        public Vec2(float x, float y) { this.x = x; this.y = y; }
        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.x - b.x, a.y - b.y);
        public static Vec2 operator *(Vec2 a, float f) => new Vec2(a.x * f, a.y * f);
    }

    public struct Vec3
    {
        public float x, y, z, w;
        public Vec3(float x, float y, float z = 0, float w = -1) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public Vec2 AsVec2 => new Vec2(x, y);
    }

    public struct Vec2i
    {
        public int X, Y;
        public Vec2i(int x, int y) { X = x; Y = y; }
    }

    public struct Color
    {
        public float Red, Green, Blue, Alpha;
        public Color(float red, float green, float blue, float alpha = 1f) { Red = red; Green = green; Blue = blue; Alpha = alpha; }
        public static Color Black => new Color(0, 0, 0);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Color c && c.Red == Red && c.Green == Green && c.Blue == Blue && c.Alpha == Alpha;
        public override int GetHashCode() => (Red, Green, Blue, Alpha).GetHashCode();
        public override string ToString() => $"({Red}, {Green}, {Blue}, {Alpha})";
    }

    public class DataSourceProperty : Attribute { }

    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public virtual void RefreshValues() { }
    }

    public class MBBindingList<T> : ObservableCollection<T> { }

    public class ResourceDepot { }
}

namespace TaleWorlds.Localization
{
    /// <summary>"{=id}text" gives text, with {newline} as a line break; there are no translation files.</summary>
    public class TextObject
    {
        private readonly string _text;
        public TextObject(string value) { _text = Regex.Replace(value, @"^\{=[^}]*\}", "").Replace("{newline}", "\n"); }
        public override string ToString() => _text;
    }
}

namespace TaleWorlds.InputSystem
{
    public enum InputKey { M }

    public static class Input
    {
        /// <summary>The keys pressed in the current frame, set by the host.</summary>
        public static HashSet<InputKey> PressedKeys { get; } = new HashSet<InputKey>();
        public static bool IsKeyPressed(InputKey key) => PressedKeys.Contains(key);
    }
}

namespace TaleWorlds.Core
{
    public class Game { }
    public interface IGameStarter { }
    public class Banner { }
    public enum AgentState { Active, Killed }
}
