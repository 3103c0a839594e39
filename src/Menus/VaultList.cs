/*
 * Creates NativeUI text-list rows whose background, title, value and arrows are drawn by Draw
 * instead of by the library. Create asks GeneratedConstructor for a subclass built at runtime,
 * once, by Generate, and falls back to the stock list when that is null. The per-item tables and
 * the single status slot filled by SetFallback, UseWindowsFontValues and SetStatus are read by
 * DrawList on every draw, so they may be filled before or after a row is created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Reflection.Emit;
using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Menus {
    // Vault's own text-list row. The value is drawn ourselves with the active font set,
    // or the Cyrillic one for lists that ask for it. Everything else about a NativeUI
    // list - the event types, SelectedIndex, the item list - is the library's own.
    //
    // The draw goes through a small subclass generated once at runtime, whose DrawItem
    // does nothing but forward to Draw; if that generation fails, the library's own list
    // is used and nothing else changes.
    public static class VaultList {
        /// <summary>
        /// DrawItem is defined as protected in the generated type, so the reflection lookup needs
        /// NonPublic as well as Public.
        /// </summary>
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Lists whose values are drawn with the Cyrillic font set.
        private static readonly HashSet<NativeUI.Item.List>
            WindowsFontItems = new HashSet<NativeUI.Item.List>();

        // A list whose values come from outside this file can say what to show when it
        // is empty.
        private static readonly Dictionary<NativeUI.Item.List, Func<string>>
            Fallbacks = new Dictionary<NativeUI.Item.List, Func<string>>();
        private static readonly HashSet<NativeUI.Item.List> WarnedEmpty = new HashSet<NativeUI.Item.List>();

        public static NativeUI.Item.List Create(Menu menu, string title, string description,
            List<string> values, NativeUI.EventHandler.ClickEventHandler onClick,
            NativeUI.EventHandler.SelectedIndexChangedEventHandler onChanged = null) {
            // Both paths pass true for the base constructor's boolean, the generated one inside
            // its own constructor body, so rows built either way differ only in how they draw.
            var ctor = GeneratedConstructor();
            return ctor != null
                ? (NativeUI.Item.List)ctor.Invoke(new object[] {
                    menu, title, description, values, onClick, onChanged })
                : new NativeUI.Item.List(menu, title, description, values,
                    true, onClick, onChanged);
        }

        /// <summary>
        /// A later call for the same item replaces its earlier fallback.
        /// </summary>
        public static void SetFallback(NativeUI.Item.List item, Func<string> value) {
            Fallbacks[item] = value;
        }

        // One list whose shown value is replaced by a status text.
        private static NativeUI.Item.List _statusItem;
        private static string _statusText;

        /// <summary>
        /// Only one item can hold a status at a time: a second call moves the status to the new
        /// item, and the first goes back to showing its list value.
        /// </summary>
        public static void SetStatus(NativeUI.Item.List item, string text) {
            _statusItem = item;
            _statusText = text;
        }

        public static void UseWindowsFontValues(NativeUI.Item.List item) {
            WindowsFontItems.Add(item);
        }

        private static Type[] ConstructorParameters() {
            return new[] { typeof(Menu), typeof(string), typeof(string), typeof(List<string>),
                typeof(NativeUI.EventHandler.ClickEventHandler),
                typeof(NativeUI.EventHandler.SelectedIndexChangedEventHandler) };
        }

        private static ConstructorInfo _constructor;
        private static bool _generated;

        private static ConstructorInfo GeneratedConstructor() {
            // _generated is set before trying, so a failed generation is not retried and every
            // later call returns null, sending Create to the stock list.
            if (_generated) return _constructor;
            _generated = true;
            try {
                var type = Generate();
                // Compile the draw path now, while loading, rather than on the first
                // frame it draws.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareMethod(
                    type.GetMethod("DrawItem", AnyInstance).MethodHandle);
                _constructor = type.GetConstructor(ConstructorParameters());
            } catch (Exception e) {
                _constructor = null;
                Log.Write("Using NativeUI's own list drawing: " + e);
            }
            return _constructor;
        }

        private static Type Generate() {
            var baseType = typeof(NativeUI.Item.List);
            var parameters = ConstructorParameters();
            // The base constructor is the form with a bool inserted after the values list; if the
            // library has no such constructor this lookup returns null, the Emit of the call below
            // throws, and GeneratedConstructor catches it.
            var baseCtor = baseType.GetConstructor(new[] {
                parameters[0], parameters[1], parameters[2], parameters[3],
                typeof(bool), parameters[4], parameters[5] });

            var asmBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName("IVVaultMenu.Lists"), AssemblyBuilderAccess.Run);
            var module = asmBuilder.DefineDynamicModule("IVVaultMenu.Lists");
            var type = module.DefineType("GeneratedList",
                TypeAttributes.Public | TypeAttributes.Sealed, baseType);

            var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters);
            var il = ctor.GetILGenerator();
            // Constructor IL loads this and the first three arguments, the values list, the
            // constant true, then both handlers, matching the base constructor's order.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Ldarg_3);
            il.Emit(OpCodes.Ldarg_S, (byte)4);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Ldarg_S, (byte)5);
            il.Emit(OpCodes.Ldarg_S, (byte)6);
            il.Emit(OpCodes.Call, baseCtor);
            il.Emit(OpCodes.Ret);

            // Without NewSlot this virtual method overrides a base DrawItem of the same signature;
            // its body passes this as Draw's item argument along with the three draw arguments.
            var hook = type.DefineMethod("DrawItem",
                MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                typeof(void), new[] { typeof(GraphicsEventArgs), typeof(PointF), typeof(SizeF) });
            // Draw is found by name among public members, so it must stay public and must not gain
            // an overload, or GetMethod becomes ambiguous.
            var body = typeof(VaultList).GetMethod("Draw");
            il = hook.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Ldarg_3);
            il.Emit(OpCodes.Call, body);
            il.Emit(OpCodes.Ret);
            return type.CreateType();
        }

        // Only the first drawing failure is logged.
        private static bool _drawFailed;

        /// <summary>
        /// Any exception is swallowed on every frame so the menu keeps running; only the first is
        /// logged, and the row may be left half drawn.
        /// </summary>
        public static void Draw(NativeUI.Item.List item, GraphicsEventArgs args,
            PointF position, SizeF size) {
            try {
                DrawList(item, args, position, size);
            } catch (Exception e) {
                if (_drawFailed) return;
                _drawFailed = true;
                Log.Write("List drawing failed: " + e);
            }
        }

        private static void DrawList(NativeUI.Item.List item, GraphicsEventArgs args,
            PointF position, SizeF size) {
            bool selected = item.IsSelected;
            var g = args.Graphics;

            var font = Theme.Current;
            var textFont = WindowsFontItems.Contains(item) ? Theme.Cyrillic : font;

            int count = item.ItemList.Count;
            // The index is capped at the last entry: with three values and SelectedIndex 5, the
            // third value is shown.
            string value = count == 0 ? EmptyValue(item) : item.ItemList[Math.Min(item.SelectedIndex, count - 1)];
            // The status text replaces the value even when the list is empty.
            if (item == _statusItem) value = _statusText;
            // The value's width, capped at 270.
            float fit = Math.Min(Theme.MaxValueWidth, textFont.ItemFit.Width(value) + 4f);
            var textColor = selected ? Theme.OnAmber : Theme.Ivory;

            g.DrawRectangle(new RectangleF(position.X, position.Y, size.Width, size.Height),
                selected ? Theme.Amber : Theme.CharcoalGlass);
            // The title's box shrinks as the value widens: a value 96 wide gives fit 100 and a
            // title width of 265.
            g.DrawText(item.TitleText, new RectangleF(position.X + 11f, position.Y + 5f, 365f - fit, 30f),
                TextAlignment.Left, textColor, font.Item);

            // Selected rows with values get arrows around a centred value: with fit 100 the left
            // arrow starts at X+277, the value spans X+308 to X+408 and the right arrow starts at
            // X+396.
            if (selected && count != 0) {
                LoadArrows();
                g.DrawSprite(_arrowLeft, new RectangleF(position.X + 381f - (fit + 4f), position.Y, 37.002f, 37.002f));
                g.DrawText(value, new RectangleF(position.X + 408f - fit, position.Y + 5f, fit, 30f),
                    TextAlignment.Center, textColor, textFont.Item);
                g.DrawSprite(_arrowRight, new RectangleF(position.X + 396f, position.Y, 37.002f, 37.002f));
            } else {
                g.DrawText(value, new RectangleF(position.X + 421f - fit, position.Y + 5f, fit, 30f),
                    TextAlignment.Right, textColor, textFont.Item);
            }
        }

        // An empty list shows its fallback, or nothing, and is logged once.
        private static string EmptyValue(NativeUI.Item.List item) {
            Func<string> fallback;
            // The fallback is called on every draw of an empty list, not only the first; only the
            // log line is limited to once per item.
            var value = Fallbacks.TryGetValue(item, out fallback) ? fallback() : "";
            if (WarnedEmpty.Add(item))
                Log.Write("List \"" + item.TitleText + "\" has no values, showing \"" + value + "\"");
            return value;
        }

        private static Texture _arrowLeft;
        private static Texture _arrowRight;
        private static void LoadArrows() {
            // Both textures are loaded together on first use, tinted OnAmber because arrows appear
            // only on selected rows, whose background is Amber.
            if (_arrowLeft != null) return;
            var basePath = NativeUI.Resource.NativeUIBasePath;
            _arrowLeft = NativeUI.Resource.LoadTextureWithColor(
                basePath, NativeUI.Resource.IconNameListArrowLeft, Theme.OnAmber);
            _arrowRight = NativeUI.Resource.LoadTextureWithColor(
                basePath, NativeUI.Resource.IconNameListArrowRight, Theme.OnAmber);
        }
    }
}
