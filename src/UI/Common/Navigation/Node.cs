/*
 * A navigation Node wraps one Unity Selectable and stores its four neighbour Nodes, which are set
 * through chaining setters that return the Node itself. Its position is looked up in the owning
 * UINavigation's Map through the UIRect found on the Selectable. Connections turns the neighbours
 * into those positions, giving -1 for a missing neighbour or one not found in Map.
 */
using NLog;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class Node
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private static bool Debug => Log.IsDebugEnabled;

        private Node left;
        private Node right;
        private Node up;
        private Node down;
        private UINavigation navigation;

        public Selectable Selectable { get; private set; }

        /// <summary>
        /// Scans Map from the start for the entry equal to the one stored under Rect, so each call
        /// is a pass over Map; -1 means no match.
        /// </summary>
        public int Index
        {
            get
            {
                for (int i = 0; i < navigation.Map.Count; ++i)
                {
                    if (navigation.Map[i] == navigation.Map[Rect])
                    {
                        return i;
                    }
                }

                if (Debug)
                {
                    Log.Debug("Node not found in map");
                }

                return -1;
            }
        }

        public NavigationConnection Connections => new NavigationConnection(right?.Index ?? -1, left?.Index ?? -1, down?.Index ?? -1, up?.Index ?? -1);

        public bool TabNavigation { get; private set; }

        public Color BaseColor { get; private set; }

        public string Type { get; private set; }

        public UIRect Rect { get; private set; }

        /// <summary>
        /// Navigation is a struct, so it is copied, changed and assigned back; true sets Explicit,
        /// false sets None, and the getter reads any mode but None as enabled.
        /// </summary>
        public bool Enable
        {
            get => Selectable.navigation.mode != UnityEngine.UI.Navigation.Mode.None;
            set
            {
                UnityEngine.UI.Navigation nav = Selectable.navigation;
                nav.mode = value ? UnityEngine.UI.Navigation.Mode.Explicit : UnityEngine.UI.Navigation.Mode.None;
                Selectable.navigation = nav;
            }
        }

        public Node(UINavigation navigation, Selectable selectable, string type = null, bool tabNavigation = true,
            Color? baseColor = null)
        {
            Setup(navigation, selectable, type, tabNavigation, baseColor);
        }

        private void Setup(UINavigation navigation, Selectable selectable, string type = null, bool tabNavigation = true,
            Color? baseColor = null)
        {
            this.navigation = navigation;
            Selectable = selectable;
            Type = type;
            TabNavigation = tabNavigation;
            BaseColor = baseColor ?? UINavigation.DefaultBaseColor;
            Rect = Selectable != null ? Selectable.GetComponent<UIRect>() : null;
        }

        public Node Left(Node node)
        {
            left = node;
            return this;
        }

        public Node Right(Node node)
        {
            right = node;
            return this;
        }

        public Node Up(Node node)
        {
            up = node;
            return this;
        }

        public Node Down(Node node)
        {
            down = node;
            return this;
        }

        /// <summary>
        /// Takes the sides clockwise from the top (up, right, down, left), the same order NavBox
        /// uses.
        /// </summary>
        public Node Set(Node up, Node right, Node down, Node left)
        {
            Up(up).Left(left).Right(right).Down(down);
            return this;
        }

        public Node Set(NavBox box)
        {
            Up(box.Top).Left(box.Left).Right(box.Right).Down(box.Bottom);
            return this;
        }

        public bool IsDestroyed()
        {
            // Unity's == reports a destroyed component as null while the reference cast to object
            // stays non-null, so this is true only for a UIRect that existed and was destroyed,
            // not for one never set.
            return Rect == null && (object)Rect != null;
        }

        /// <summary>
        /// Lets callers write if (node) or !node as a null test.
        /// </summary>
        public static implicit operator bool(Node c) => c != null;

        /// <summary>
        /// Removes the Map entry under Rect and adds it again for this Node, so Index reflects
        /// where Map places the re-added entry.
        /// </summary>
        public void PushToEnd()
        {
            navigation.Map.Remove(Rect);
            navigation.Map.Add(Rect, this);
        }

        public class NavBox
        {
            public readonly Node Top;
            public readonly Node Bottom;
            public readonly Node Left;
            public readonly Node Right;

            public NavBox()
            {
            }

            /// <summary>
            /// Uses one Node for all four sides; the parameterless constructor leaves every side
            /// null.
            /// </summary>
            public NavBox(Node node)
            {
                Top = node;
                Bottom = node;
                Left = node;
                Right = node;
            }

            public NavBox(Node top, Node right, Node bottom, Node left)
            {
                Top = top;
                Bottom = bottom;
                Left = left;
                Right = right;
            }
        }
    }
}
