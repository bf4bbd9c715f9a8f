/*
 * Describes a rectangle content class with position, size, visibility and z-order properties. The
 * static constructor first creates the four descriptors. It then lists them with their attributes
 * in one array, builds the ContentClass from that array, and finally derives the ContentObjectType
 * from the class's display name and identifier, so that order must be kept. No base class is
 * passed to this ContentClass.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;
using Torverex.Scripting.Compatibility.Api;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApRect
    {
        public static readonly ContentClass Class;
        public static readonly Size2DPropertyDescriptor PropertyPosition;
        public static readonly Size2DPropertyDescriptor PropertySize;
        public static readonly IntPropertyDescriptor PropertyZIndex;
        public static readonly BoolPropertyDescriptor PropertyVisible;
        public static readonly ContentObjectType Type;

        static ApRect()
        {
            PropertyPosition = new Size2DPropertyDescriptor(PropertyIdentifiers.POSITION, PropertyIdentifiers.POSITION,
                ContentObjectPropertyAccess.FullAccess, new Size2D(0,0), WordIdentifiers.Position);
            PropertySize = new Size2DPropertyDescriptor(PropertyIdentifiers.SIZE, PropertyIdentifiers.SIZE,
                ContentObjectPropertyAccess.FullAccess, new Size2D(0, 0), WordIdentifiers.Size);
            // Unlike the other three, ZIndex gets no word identifier, and below it gets no
            // attributes at all.
            PropertyZIndex = new IntPropertyDescriptor("ZIndex", "ZIndex",
                ContentObjectPropertyAccess.FullAccess, 0);
            PropertyVisible =
                new BoolPropertyDescriptor(PropertyIdentifiers.VISIBLE, PropertyIdentifiers.VISIBLE, ContentObjectPropertyAccess.FullAccess,
                    true, WordIdentifiers.Visible);

            // Position alone carries a value range, bounded by Size2D(0,0) and
            // Size2D(10000,10000); its default of 0 by 0 sits on the lower bound. Size and
            // visibility get only the inspectable attribute.
            ContentObjectPropertyDescriptor[] properties = new ContentObjectPropertyDescriptor[]
            {
                PropertyPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                    new ContentObjectPropertyValueRangeAttribute(new Size2D(0,0), new Size2D(10000,10000))),
                PropertySize.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyVisible.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyZIndex
            };

            Class = new ContentClass("ApRect", "ApRect", ClassIdentifiers.ApRect, properties);
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
