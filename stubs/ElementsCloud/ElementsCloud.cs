// Stands in for the ElementsCloud tag-cloud control (assembly ElementsCloud), which NuGet does not serve.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ElementsCloud
{
    public class ElementsCloudItem : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            return new Size(Children.Cast<UIElement>().Select(c => c.DesiredSize.Width).DefaultIfEmpty(0).Max(),
                            Children.Cast<UIElement>().Select(c => c.DesiredSize.Height).DefaultIfEmpty(0).Max());
        }
    }

    public class ElementsCloud : Canvas
    {
        public List<ElementsCloudItem> ElementsCollection { get; set; }

        public void Run()
        {
            Children.Clear();
            foreach (ElementsCloudItem item in ElementsCollection ?? new List<ElementsCloudItem>())
            {
                Children.Add(item);
            }
            InvalidateArrange();
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var placed = new List<Rect>();
            var centre = new Point(arrangeSize.Width / 2, arrangeSize.Height / 2);
            foreach (UIElement child in Children)
            {
                Size size = child.DesiredSize;
                Rect rect = Rect.Empty;
                for (double step = 0; step < 2000; step++)
                {
                    double angle = step * 0.35, radius = step * 1.5;
                    rect = new Rect(centre.X + radius * Math.Cos(angle) - size.Width / 2,
                                    centre.Y + radius * Math.Sin(angle) - size.Height / 2, size.Width, size.Height);
                    if (!placed.Any(r => r.IntersectsWith(rect)))
                    {
                        break;
                    }
                }
                placed.Add(rect);
                child.Arrange(rect);
            }
            return arrangeSize;
        }
    }
}
