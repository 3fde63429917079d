// A small working replacement of the settings library (LPConfigView.*), written from its callers in
// the mod: a config base class, its XML file, and a settings screen that lists and edits a config.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using LPConfigView.OptionViews.Config;
using TaleWorlds.Engine.Screens;

namespace LPConfigView.OptionViews.Config
{
    /// <summary>The base of a mod's settings: each public bool, float and int property is a setting.</summary>
    public abstract class IConfigOption
    {
        public bool IsEnableLog { get; set; }
        public abstract string GetTranslate(string name);
        public abstract object GetNewConfig();
        public abstract float GetFloatMax(string name);
        public abstract float GetFloatMin(string name);
        public abstract int GetSelectLimit(string name);
    }

    public class ConfigManager
    {
        private readonly string _path;
        public ConfigManager(string path) { _path = path; }

        /// <summary>Reads the file into a T, or gives a new T when there is no file.</summary>
        public T Load<T>() where T : IConfigOption, new()
        {
            if (!File.Exists(_path))
                return new T();
            using (var file = File.OpenRead(_path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(file);
        }

        public void SaveConfig(IConfigOption config)
        {
            using (var file = File.Create(_path))
                new XmlSerializer(config.GetType()).Serialize(file, config);
        }
    }
}

namespace LPConfigView.OptionViews
{
    /// <summary>A row of the settings screen; Min and Max are for a float, Choices for an int.</summary>
    public class ConfigOptionRow
    {
        public string Name, Label, Tooltip;
        public object Value;
        public float Min, Max;
        public string[] Choices;
    }

    /// <summary>Lists a config's settings and edits a copy of it; Save hands the copy on, Cancel drops it.</summary>
    public class LPConfigScreen : ScreenBase
    {
        private readonly IConfigOption _edited;
        private readonly Action<IConfigOption> _onSave;
        public string Title { get; }

        public LPConfigScreen(string title, IConfigOption config, Action<IConfigOption> onSave)
        {
            Title = title;
            _onSave = onSave;
            _edited = (IConfigOption)config.GetNewConfig();
            foreach (var setting in Settings)
                setting.SetValue(_edited, setting.GetValue(config));
        }

        private PropertyInfo[] Settings => _edited.GetType().GetProperties()
            .Where(p => p.CanWrite && (p.PropertyType == typeof(bool) || p.PropertyType == typeof(float) || p.PropertyType == typeof(int)))
            .ToArray();

        public ConfigOptionRow[] Rows => Settings.Select(p => new ConfigOptionRow
        {
            Name = p.Name,
            Label = _edited.GetTranslate(p.Name),
            Tooltip = _edited.GetTranslate(p.Name + "_description"),
            Value = p.GetValue(_edited),
            Min = p.PropertyType == typeof(float) ? _edited.GetFloatMin(p.Name) : 0,
            Max = p.PropertyType == typeof(float) ? _edited.GetFloatMax(p.Name) : 0,
            Choices = p.PropertyType == typeof(int)
                ? Enumerable.Range(0, _edited.GetSelectLimit(p.Name)).Select(i => _edited.GetTranslate(p.Name + "_" + i)).ToArray()
                : null,
        }).ToArray();

        /// <summary>Sets a setting of the copy: a float is kept within its bounds, a choice out of range is refused.</summary>
        public void Set(string name, string value)
        {
            var setting = Settings.FirstOrDefault(p => p.Name == name) ?? throw new ArgumentException("No setting " + name);
            if (setting.PropertyType == typeof(bool))
                setting.SetValue(_edited, bool.Parse(value));
            else if (setting.PropertyType == typeof(float))
                setting.SetValue(_edited, Math.Min(Math.Max(float.Parse(value, CultureInfo.InvariantCulture), _edited.GetFloatMin(name)), _edited.GetFloatMax(name)));
            else
            {
                int choice = int.Parse(value, CultureInfo.InvariantCulture);
                if (choice < 0 || choice >= _edited.GetSelectLimit(name))
                    throw new ArgumentOutOfRangeException(name, choice, "No such choice");
                setting.SetValue(_edited, choice);
            }
        }

        public void Save()
        {
            _onSave(_edited);
            ScreenManager.PopScreen();
        }

        public void Cancel() => ScreenManager.PopScreen();
    }
}
