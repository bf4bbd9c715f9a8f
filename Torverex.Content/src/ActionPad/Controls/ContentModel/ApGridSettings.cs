/*
 * Defines how grid settings are described in the content model. Four design-time-only properties
 * (snap to grid, show grid, and the grid's width and height as integer division counts) are
 * grouped into a ContentClass with identifier "apc:ap_grid_settings", and a ContentObjectType is
 * built from that class. Every field is set once in the static constructor and exposed as a
 * read-only static.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApGridSettings
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        public static readonly BoolPropertyDescriptor PropertySnapToGrid;
        public static readonly BoolPropertyDescriptor PropertyShowGrid;
        public static readonly IntPropertyDescriptor PropertyGridWidth;
        public static readonly IntPropertyDescriptor PropertyGridHeight;

        /// <summary>
        /// The descriptors are created first because the Class constructor takes them in its
        /// property array. Type comes last because it reads Class.DisplayName and Class.Identifier.
        /// </summary>
        static ApGridSettings()
        {
            PropertySnapToGrid = new BoolPropertyDescriptor(
                "SnapToGrid", "本制御を重ねて表示した際に他オブジェクトのエッジにスナップさせます。",
                ContentObjectPropertyAccess.DesignTimeOnly, true, null, null);

            PropertyShowGrid = new BoolPropertyDescriptor(
                "ShowGrid", "本制御にグリッドを表示させるか否かを表します。",
                ContentObjectPropertyAccess.DesignTimeOnly, true, null, null);

            // Both grid counts default to 20, and no range attribute is attached to them here.
            PropertyGridWidth = new IntPropertyDescriptor(
                "GridWidth", "本制御領域を何分割して縦線を引くかを表します。",
                ContentObjectPropertyAccess.DesignTimeOnly, 20, null, null);

            PropertyGridHeight = new IntPropertyDescriptor(
                "GridHeight", "本制御領域を何分割して横線を引くかを表します。",
                ContentObjectPropertyAccess.DesignTimeOnly, 20, null, null);

            Class = new ContentClass(
                "グリッド設定", "apc:ap_grid_settings",
                ApContentResources.GridSettings,
                new ContentObjectPropertyDescriptor[]
                {
                    PropertySnapToGrid,
                    PropertyShowGrid,
                    PropertyGridWidth,
                    PropertyGridHeight,
                },
                null);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
