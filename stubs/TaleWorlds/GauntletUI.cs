// A plain stand-in for the game engine (TaleWorlds.Engine.Screens, .Engine.GauntletUI, .GauntletUI,
// .GauntletUI.Data, .TwoDimension): screens, layers, widgets and sprites as plain data holders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.TwoDimension;

namespace TaleWorlds.Engine.Screens
{
    public abstract class ScreenLayer { }

    public abstract class ScreenBase
    {
        public List<ScreenLayer> Layers { get; } = new List<ScreenLayer>();
        public void AddLayer(ScreenLayer layer) => Layers.Add(layer);
    }

    public static class ScreenManager
    {
        private static readonly Stack<ScreenBase> Screens = new Stack<ScreenBase>();
        public static ScreenBase TopScreen => Screens.Count > 0 ? Screens.Peek() : null;
        public static void PushScreen(ScreenBase screen) => Screens.Push(screen);
        /// <summary>
        /// Only removes the top screen. The game's ScreenManager also runs the popped screen's
        /// deactivate and finalize steps and activates the screen beneath, none of which happens in
        /// this stub.
        /// </summary>
        public static void PopScreen() => Screens.Pop();

        /// <summary>One frame of the screen: every widget of the top screen's layers gets its late update.</summary>
        public static void Update(float dt)
        {
            foreach (var layer in TopScreen?.Layers.OfType<GauntletLayer>() ?? Enumerable.Empty<GauntletLayer>())
                foreach (var movie in layer.Movies)
                    movie.RootWidget.LateUpdate(dt);
        }
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    public class GauntletLayer : Engine.Screens.ScreenLayer
    {
        public UIContext UIContext { get; } = new UIContext();
        public List<GauntletMovie> Movies { get; } = new List<GauntletMovie>();
        /// <summary>
        /// Both arguments are ignored in this stub; in the game, localOrder sets where the layer
        /// sits among the screen's layers.
        /// </summary>
        public GauntletLayer(int localOrder, string categoryId = "GauntletLayer") { }

        /// <summary>Builds the widgets of Modules/*/GUI/Prefabs/movieName.xml, bound to dataSource.</summary>
        public GauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            var file = Directory.GetDirectories(BasePath.Name + "Modules")
                .Select(module => module + "/GUI/Prefabs/" + movieName + ".xml").First(File.Exists);
            var root = XDocument.Load(file).Root.Element("Window").Elements().Single();
            var movie = new GauntletMovie(movieName, MovieBuilder.Build(root, dataSource, UIContext));
            Movies.Add(movie);
            return movie;
        }
    }

    public static class UIResourceManager
    {
        /// <summary>
        /// Starts empty in this stub, whereas in the game it is loaded from the game's sprite data
        /// when the UI starts.
        /// </summary>
        public static SpriteData SpriteData { get; } = new SpriteData();
        public static ResourceContext ResourceContext { get; } = new ResourceContext();
        public static ResourceDepot UIResourceDepot { get; } = new ResourceDepot();
    }

    public class EngineTexture
    {
        public Engine.Texture Texture { get; }
        public EngineTexture(Engine.Texture texture) { Texture = texture; }
    }
}

namespace TaleWorlds.GauntletUI.Data
{
    public class GauntletMovie
    {
        public string MovieName { get; }
        public Widget RootWidget { get; }
        public GauntletMovie(string movieName, Widget rootWidget) { MovieName = movieName; RootWidget = rootWidget; }
    }

    /// <summary>
    /// One widget an element; an attribute sets the widget's property of that name, "@Name" binds it
    /// to the data source's property Name, and DataSource="{List}" with an ItemTemplate gives one
    /// item widget an element of the list.
    /// </summary>
    internal static class MovieBuilder
    {
        public static Widget Build(XElement element, object dataSource, UIContext context)
        {
            var widget = (Widget)Activator.CreateInstance(WidgetType(element.Name.LocalName), context);
            foreach (var attribute in element.Attributes().Where(a => a.Name != "DataSource"))
                Set(widget, attribute.Name.LocalName, attribute.Value, dataSource);
            foreach (var child in element.Element("Children")?.Elements() ?? Enumerable.Empty<XElement>())
                widget.AddChild(Build(child, dataSource, context));
            var template = element.Element("ItemTemplate")?.Elements().Single();
            if (template != null)
            {
                var list = (IList)Property(dataSource, element.Attribute("DataSource").Value.Trim('{', '}')).GetValue(dataSource);
                var items = new Dictionary<object, Widget>();
                void Add(object item) => widget.AddChild(items[item] = Build(template, item, context));
                foreach (var item in list)
                    Add(item);
                ((INotifyCollectionChanged)list).CollectionChanged += (sender, e) =>
                {
                    foreach (var item in e.OldItems ?? new object[0])
                    {
                        widget.RemoveChild(items[item]);
                        items.Remove(item);
                    }
                    foreach (var item in e.NewItems ?? new object[0])
                        Add(item);
                };
            }
            return widget;
        }

        private static readonly Dictionary<string, Type> WidgetTypes = new Dictionary<string, Type>();

        /// <summary>Found once a name: a mark's widget is built each time an agent is.</summary>
        private static Type WidgetType(string name)
        {
            if (!WidgetTypes.TryGetValue(name, out var type))
                WidgetTypes[name] = type = FindWidgetType(name);
            return type;
        }

        private static Type FindWidgetType(string name)
        {
            var engine = typeof(Widget).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .First(t => t.Name == name && typeof(Widget).IsAssignableFrom(t));
        }

        private static PropertyInfo Property(object target, string name) =>
            target.GetType().GetProperty(name) ?? throw new ArgumentException(target.GetType().Name + " has no property " + name);

        private static void Set(Widget widget, string name, string value, object dataSource)
        {
            var property = Property(widget, name);
            if (!value.StartsWith("@"))
            {
                property.SetValue(widget, Parse(value, property.PropertyType));
                return;
            }
            var source = Property(dataSource, value.Substring(1));
            property.SetValue(widget, source.GetValue(dataSource));
            ((INotifyPropertyChanged)dataSource).PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == source.Name)
                    property.SetValue(widget, source.GetValue(dataSource));
            };
        }

        private static object Parse(string value, Type type)
        {
            if (type == typeof(Sprite))
            {
                UIResourceManager.SpriteData.SpriteNames.TryGetValue(value, out var sprite);
                return sprite;
            }
            return type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace TaleWorlds.GauntletUI
{
    public class UIContext { }
    public class Brush { public float GlobalAlphaFactor { get; set; } = 1; }
    public enum HorizontalAlignment { Left, Center, Right }
    public enum VerticalAlignment { Top, Center, Bottom }

    public class Widget
    {
        private readonly List<Widget> _children = new List<Widget>();
        public Widget(UIContext context) { Context = context; }
        public UIContext Context { get; }
        public float SuggestedWidth { get; set; }
        public float SuggestedHeight { get; set; }
        public float PositionXOffset { get; set; }
        public float PositionYOffset { get; set; }
        public Color Color { get; set; } = new Color(1, 1, 1);
        public bool IsVisible { get; set; } = true;
        public Sprite Sprite { get; set; }
        public Brush Brush { get; } = new Brush();
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Widget ParentWidget { get; private set; }
        public IReadOnlyList<Widget> Children => _children;
        public int ChildCount => _children.Count;

        public void AddChild(Widget child)
        {
            child.ParentWidget = this;
            _children.Add(child);
        }

        public void RemoveChild(Widget child)
        {
            _children.Remove(child);
            child.ParentWidget = null;
        }

        public int GetSiblingIndex() => ParentWidget._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            ParentWidget._children.Remove(this);
            ParentWidget._children.Insert(index, this);
        }

        protected virtual void OnLateUpdate(float dt) { }

        internal void LateUpdate(float dt)
        {
            OnLateUpdate(dt);
            foreach (var child in _children.ToArray())
                child.LateUpdate(dt);
        }
    }
}

namespace TaleWorlds.TwoDimension
{
    public class ResourceContext { }

    public class Texture
    {
        public EngineTexture PlatformTexture { get; }
        public Texture(EngineTexture platformTexture) { PlatformTexture = platformTexture; }
    }

    public abstract class Sprite
    {
        public string Name { get; }
        protected Sprite(string name) { Name = name; }
    }

    public class SpriteGeneric : Sprite
    {
        public SpritePart SpritePart { get; }
        public SpriteGeneric(string name, SpritePart spritePart) : base(name) { SpritePart = spritePart; }
    }

    public class SpritePart
    {
        public string Name { get; }
        public SpriteCategory Category { get; }
        public int Width { get; }
        public int Height { get; }
        public int SheetID { get; set; }
        public int SheetX { get; set; }
        public int SheetY { get; set; }
        public SpritePart(string name, SpriteCategory category, int width, int height)
        {
            Name = name; Category = category; Width = width; Height = height;
        }
        /// <summary>The engine works out the part's texture coordinates here; the stand-in draws nothing.</summary>
        public void UpdateInitValues() { }
    }

    public class SpriteCategory
    {
        public string Name { get; }
        public SpriteData SpriteData { get; }
        public int SpriteSheetCount { get; }
        public Vec2i[] SheetSizes { get; set; }
        public List<Texture> SpriteSheets { get; } = new List<Texture>();
        public SpriteCategory(string name, SpriteData spriteData, int spriteSheetCount)
        {
            Name = name; SpriteData = spriteData; SpriteSheetCount = spriteSheetCount;
        }

        /// <summary>One sheet entry a sheet, its picture not loaded.</summary>
        public void Load(ResourceContext resourceContext, ResourceDepot resourceDepot)
        {
            SpriteSheets.Clear();
            SpriteSheets.AddRange(Enumerable.Range(0, SpriteSheetCount).Select(_ => new Texture(null)));
        }
    }

    public class SpriteData
    {
        public Dictionary<string, SpriteCategory> SpriteCategories { get; } = new Dictionary<string, SpriteCategory>();
        public Dictionary<string, Sprite> SpriteNames { get; } = new Dictionary<string, Sprite>();
    }
}
