// Stands in for Visual Studio: the objects behind its interfaces that the add-in calls, each with only the
// members that it calls (see StandIn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace DevEnv
{
    /// <summary>A node of Solution Explorer: UIHierarchyItem, and UIHierarchyItems for its children.</summary>
    public class Node
    {
        private readonly Host host;
        private readonly List<Node> children = new List<Node>();

        public Node(Host host, Element element)
        {
            this.host = host;
            Element = element;
            Expanded = true;
        }

        public Element Element { get; private set; }
        public bool Expanded { get; set; }
        public bool Selected { get; set; }
        public int Count { get { return children.Count; } }
        public Node UIHierarchyItems { get { return this; } }
        public Host DTE { get { return host; } }

        public object Object
        {
            get { return StandIn.Of(Element.Kind, Element); }
        }

        public Node Item(object index)
        {
            return children[(int)index - 1];
        }

        public IEnumerator GetEnumerator()
        {
            return children.Select(child => StandIn.Of<UIHierarchyItem>(child)).GetEnumerator();
        }

        public void Select(vsUISelectionType how)
        {
            if (how == vsUISelectionType.vsUISelectionTypeSelect)
            {
                foreach (Node node in host.Root.All())
                {
                    node.Selected = false;
                }
            }
            Selected = true;
        }

        public Node Add(Element element)
        {
            Node child = new Node(host, element);
            children.Add(child);
            return child;
        }

        public IEnumerable<Node> All()
        {
            return children.SelectMany(child => new[] { child }.Concat(child.All()));
        }

        public void Print(TextWriter output, int depth)
        {
            if (Element != null)
            {
                string state = children.Count == 0 ? "    " : Expanded ? "[-] " : "[+] ";
                output.WriteLine(new string(' ', 2 * depth) + state + Element.Properties.Item("Name").Value + (Selected ? "  (selected)" : ""));
            }
            foreach (Node child in children)
            {
                child.Print(output, depth + 1);
            }
        }
    }

    /// <summary>A Solution, Project (a web site too) or ProjectItem, whose Kind is the interface that it is handed out as.</summary>
    public class Element
    {
        public Element(Type kind, string fullName, params string[] properties)
        {
            Kind = kind;
            FullName = fullName;
            Properties = new PropertyList(properties);
        }

        public Type Kind { get; private set; }
        public string FullName { get; private set; }
        public PropertyList Properties { get; private set; }
        public Configuration ConfigurationManager { get; set; }
        public object SubProject { get { return null; } }

        public string get_FileNames(short index)
        {
            return FullName;
        }
    }

    /// <summary>A project's ConfigurationManager, which is also its active Configuration.</summary>
    public class Configuration
    {
        public Configuration(PropertyList properties)
        {
            Properties = properties;
        }

        public Configuration ActiveConfiguration { get { return this; } }
        public PropertyList Properties { get; private set; }
    }

    public class PropertyList
    {
        public readonly List<Property> Items = new List<Property>();

        /// <summary>The properties, from their names and values in turn.</summary>
        public PropertyList(params string[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                Items.Add(new Property { Name = namesAndValues[i], Value = namesAndValues[i + 1] });
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Items.Select(property => StandIn.Of<EnvDTE.Property>(property)).GetEnumerator();
        }

        public Property Item(object index)
        {
            Property property = Items.FirstOrDefault(p => p.Name.Equals(index));
            if (property == null)
            {
                throw new ArgumentException("No property " + index);
            }
            return property;
        }
    }

    public class Property
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The command bars of the host: CommandBars.</summary>
    public class BarList
    {
        public readonly List<Bar> Items;

        public BarList(IEnumerable<Bar> bars)
        {
            Items = bars.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return Items.Select(bar => StandIn.Of<CommandBar>(bar)).GetEnumerator();
        }

        /// <summary>Throws ArgumentException for a name that it doesn't hold, as the host does.</summary>
        public Bar this[object name]
        {
            get
            {
                Bar bar = Items.FirstOrDefault(b => b.Name.Equals(name));
                if (bar == null)
                {
                    throw new ArgumentException("No command bar " + name);
                }
                return bar;
            }
        }
    }

    /// <summary>A command bar, popup or button: CommandBar, CommandBarControls, CommandBarControl, CommandBarPopup and CommandBarEvents.</summary>
    public class Bar
    {
        public readonly List<Bar> Items = new List<Bar>();
        private bool popup;

        public string Name { get; set; }
        public string Caption { get; set; }
        public string TooltipText { get; set; }
        public string Tag { get; set; }
        public Bar Controls { get { return this; } }
        public event _dispCommandBarControlEvents_ClickEventHandler Click;

        public object Add(object type, object id = null, object parameter = null, object before = null, object temporary = null)
        {
            Bar control = new Bar { popup = (MsoControlType)type == MsoControlType.msoControlPopup };
            Items.Insert(before is int ? Math.Min((int)before - 1, Items.Count) : Items.Count, control);
            return control.popup ? StandIn.Of<CommandBarPopup>(control) : (object)control;
        }

        public void RaiseClick()
        {
            bool handled = false, cancelDefault = false;
            if (Click != null)
            {
                Click(StandIn.Of<CommandBarControl>(this), ref handled, ref cancelDefault);
            }
        }

        public void Print(TextWriter output, int depth)
        {
            foreach (Bar item in Items)
            {
                output.WriteLine(new string(' ', 2 * depth) + item.Caption + (item.popup ? " >" : ""));
                item.Print(output, depth + 1);
            }
        }
    }

    /// <summary>The code window with a file opened: Window, TextSelection.</summary>
    public class Editor
    {
        private readonly string text;
        private int anchor, active;

        public Editor(string file, int line, int column, int length)
        {
            text = File.ReadAllText(file);
            anchor = text.Split('\n').Take(line - 1).Sum(l => l.Length + 1) + column - 1;
            active = anchor + length;
        }

        public object Selection { get { return StandIn.Of<TextSelection>(this); } }
        public string Text { get { return text.Substring(Math.Min(anchor, active), Math.Abs(active - anchor)); } }
        public Point ActivePoint { get { return new Point(active); } }

        public void WordLeft(bool extend, int count)
        {
            int offset = active;
            for (int i = 0; i < count; i++)
            {
                offset = WordStartLeftOf(offset);
            }
            MoveTo(offset, extend);
        }

        public void WordRight(bool extend, int count)
        {
            int offset = active;
            for (int i = 0; i < count; i++)
            {
                offset = WordStartRightOf(offset);
            }
            MoveTo(offset, extend);
        }

        public void MoveToPoint(Point point, bool extend)
        {
            MoveTo(point.Offset, extend);
        }

        // Moves the caret, and the selection's other end with it unless the selection is extended.
        private void MoveTo(int offset, bool extend)
        {
            active = offset;
            if (!extend)
            {
                anchor = active;
            }
        }

        // The kinds of characters that words are made of: a line's end, blanks, letters and digits, the rest.
        private int Kind(int i)
        {
            char c = text[i];
            return c == '\n' ? 0 : char.IsWhiteSpace(c) ? 1 : char.IsLetterOrDigit(c) || c == '_' ? 2 : 3;
        }

        // The next word's start: past the run of characters of one kind and the blanks after it, or past a line's end.
        private int WordStartRightOf(int i)
        {
            if (i < text.Length && Kind(i) == 0)
            {
                return i + 1;
            }
            int kind = i < text.Length ? Kind(i) : 1;
            while (kind != 1 && i < text.Length && Kind(i) == kind)
            {
                i++;
            }
            while (i < text.Length && Kind(i) == 1)
            {
                i++;
            }
            return i;
        }

        // The start of the word before: back over the blanks before it and the run of one kind, stopping at a
        // line's start, or back over a line's end.
        private int WordStartLeftOf(int i)
        {
            int start = i;
            while (i > 0 && Kind(i - 1) == 1)
            {
                i--;
            }
            if (i == 0 || Kind(i - 1) == 0)
            {
                return i < start ? i : Math.Max(i - 1, 0);
            }
            int kind = Kind(i - 1);
            while (i > 0 && Kind(i - 1) == kind)
            {
                i--;
            }
            return i;
        }
    }

    /// <summary>A place in the opened file: VirtualPoint and EditPoint.</summary>
    public class Point
    {
        public Point(int offset)
        {
            Offset = offset;
        }

        public int Offset { get; private set; }

        public Point CreateEditPoint()
        {
            return new Point(Offset);
        }
    }
}
