/*
 * A Fire background whose internal brush is turned sideways and stretched. Inside the
 * TransformGroup the brush is first rotated 90 degrees about its center, then scaled 4 by 3 about
 * the relative point (0.7, 0.5).
 */
using System.Windows;
using System.Windows.Media;
using FrontDisplay.Controls;
using FrontDisplay.Properties;

namespace FrontDisplay.Backgrounds
{
    public class Wind : Fire
    {
        public Wind()
            : base(400, 40, false)
        {
            var transformGroup = new TransformGroup();
            
            transformGroup.Children.Add(new RotateTransform(90, 0.5, 0.5));
            transformGroup.Children.Add(new ScaleTransform(4, 3, 0.7, 0.5));
            InternalBrush.RelativeTransform = transformGroup;
        }

        public override string Name
        {
            get { return "Wind"; }
        }
    }
}
