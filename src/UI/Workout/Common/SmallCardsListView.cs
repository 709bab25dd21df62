/*
 * Lays out rows of small cards from top to bottom, each row headed by a title label, and wires
 * directional navigation between them. AddLine reparents the given cards under this view, grows
 * Height by one row and records the row. Clear destroys every title and card and resets Height to
 * 0. Navigation registers each card that has a Selectable as a node and links the nodes as a grid:
 * left and right within a row with wrap-around, up and down between rows by column, and the outer
 * rows to the surrounding box.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common.Cards;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class SmallCardsListView : UIRect
    {
        /// <summary>
        /// One row: its title label and the cards placed beneath it.
        /// </summary>
        private class Line
        {
            public IReadOnlyList<CardSmall> Cards;
            public UILabel Title;
        }
        
        private readonly List<Line> lines = new List<Line>();
        
        private const float TitleBottomPadding = 24;
        private const float CardsSpacing = 48;
        private const float LineBottomPadding = 56;

        public void AddLine(string title, IReadOnlyList<CardSmall> cards)
        {
            // Null or empty card lists add nothing, so every stored row has at least one card;
            // LayoutChildren depends on this when it reads Cards[0].
            if (cards == null || cards.Count == 0) return;

            var titleLabel = LabelFactory.Create(transform, title, 32, Fonts.Workouts.BarlowCondensed400);
            titleLabel.name = "title_" + title;
            titleLabel.Color = Colors.Workouts.White;
            
            cards.ForEach(card =>
            {
                card.Parent = transform;
            });

            lines.Add(new Line
            {
                Title = titleLabel,
                Cards = cards
            });

            // Height grows by a fixed amount per row; a title 38 tall adds 38 + 24 + 176 + 56 =
            // 294.
            Height += titleLabel.Height + TitleBottomPadding + 176f + LineBottomPadding;

            NeedsLayoutChildren = true;
        }

        public bool Empty()
        {
            return lines.Count == 0;
        }

        public void Clear()
        {
            // Each row's objects are destroyed before the list is emptied, so nothing keeps
            // references to them.
            lines.ForEach(DestroyLine);
            lines.Clear();

            Height = 0;
            NeedsLayoutChildren = true;
        }

        private void DestroyLine(Line line)
        {
            Destroy(line.Title.gameObject);
            
            foreach (var card in line.Cards)
            {
                Destroy(card.gameObject);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float y = 0;

            foreach (var line in lines)
            {
                line.Title.Position = new Vector2(0, y);
                y = line.Title.Bottom + TitleBottomPadding;

                for (var i = 0; i < line.Cards.Count; i++)
                {
                    var card = line.Cards[i];
                    // Cards are placed left to right by index using each card's own width; cards
                    // 200 wide sit at x = 0, 248 and 496.
                    card.Position = new Vector2(i * (card.Width + CardsSpacing), y);
                }

                // The next row starts below the first card's height plus padding, so a row of
                // cards with mixed heights is spaced by its first card.
                y += line.Cards[0].Height + LineBottomPadding;
            }
        }
        
        private List<List<Node>> NavigationNodes(UINavigation navigation)
        {
            var cardsLines = new List<List<Node>>();
            if (lines.Count == 0) return cardsLines;

            // Rows are kept only when their first card still exists.
            var cardsList = lines
                .Where(a => a.Cards.Count > 0 && a.Cards[0] != null)
                .Select(a => a.Cards)
                .ToList();
            
            // Within each row, cards without a Selectable are skipped, and each remaining card is
            // registered with the navigation to get its node.
            cardsLines.AddRange(cardsList.Select(t => global::Unity.VisualScripting.LinqUtility.NotNull(t
                .Where(card => card.GetComponent<UnityEngine.UI.Selectable>() != null)
                .Select(card => navigation.Add(card.GetComponent<UnityEngine.UI.Selectable>())))
                .ToList())
            );

            return cardsLines;
        }

        public Node.NavBox Navigation(UINavigation navigation, Node.NavBox surrounding)
        {
            var cardsLines = NavigationNodes(navigation);
            // Rows where no card had a Selectable are dropped, so the row indices below refer only
            // to rows that have nodes.
            cardsLines.RemoveAll(l => l.Count == 0);
            if (cardsLines.Count == 0)
                return new Node.NavBox();

            for (var curLine = 0; curLine < cardsLines.Count; curLine++)
            {
                var line = cardsLines[curLine];
                for (var curItemInList = 0; curItemInList < line.Count; curItemInList++)
                {
                    if (curItemInList > 0)
                    {
                        line[curItemInList].Left(line[curItemInList - 1]);
                        line[curItemInList - 1].Right(line[curItemInList]);
                    }

                    // Vertical links are made by column and only where the row above has that
                    // column; surplus cards in a longer row get no link up to it.
                    if (curLine > 0 && cardsLines[curLine - 1].Count > curItemInList)
                    {
                        line[curItemInList].Up(cardsLines[curLine - 1][curItemInList]);
                        cardsLines[curLine - 1][curItemInList].Down(line[curItemInList]);
                    }

                    // The first row links up to the surrounding top and the last row links down to
                    // the surrounding bottom; a single row gets both links.
                    if (curLine == 0)
                        line[curItemInList].Up(surrounding.Top);
                    
                    if (cardsLines.Count - 1 == curLine)
                        line[curItemInList].Down(surrounding.Bottom);
                }
                
                // Wrap-around: moving left from the first card reaches the last card, and moving
                // right from the last card reaches the first.
                if (line.Count > 1)
                {
                    line[0].Left(line[line.Count - 1]);
                    line[line.Count - 1].Right(line[0]);
                }
            }

            // The box is built from the first and last nodes of the first row, the first node of
            // the last row, and the first node of the first row again.
            return new Node.NavBox(cardsLines[0][0],
                cardsLines[0][cardsLines[0].Count - 1], 
                cardsLines[cardsLines.Count - 1][0],
                cardsLines[0][0]);
        }
    }
}
