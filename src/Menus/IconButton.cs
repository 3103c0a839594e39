using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Core;
using Drawing = System.Drawing;

namespace JalraNix.IVVaultMenu.Menus
{
	/// <summary>The icon on a main-menu row, and the construction that puts it there.</summary>
	/// <remarks>NativeUI has no button with a picture, hence the generated subclass an icon button is made of.</remarks>
	public static partial class IconButton
	{
		/// <summary>The icon held per row, normal and selected.</summary>
		private static readonly Dictionary<Item.Button, Texture[]> Icons = new Dictionary<Item.Button, Texture[]>();

		/// <summary>Rows whose icon cannot be drawn. Drawing falls back to the plain row after the first failure instead of failing on every frame.</summary>
		private static readonly HashSet<Item.Button> Failed = new HashSet<Item.Button>();

		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public
			| BindingFlags.NonPublic;

		/// <summary>
		/// Generation is attempted once per process. A failure is never retried.
		/// </summary>
		private static bool _generated; // tried and failed counts as tried

		private static ConstructorInfo _constructor; // null: the subclass could not be generated, the rows are NativeUI's own buttons

		/// <summary>A NativeUI button carrying the icon, or, when the subclass cannot be built, a plain one.</summary>
		public static Item.Button Create(Menu menu, string title, string description, Menu nested)
		{
			ConstructorInfo subclass = GeneratedConstructor();
			return subclass == null
				? new Item.Button(menu, title, description, true, nested)
				: (Item.Button)subclass.Invoke(new object[] { menu, title, description, nested });
		}

		/// <summary>Gives a row its icon pair; ignored when any of them is missing.</summary>
		internal static void SetIcon(Item.Button item, Texture normal, Texture selected)
		{
			if (item == null || normal == null || selected == null) return;
			Icons[item] = new Texture[] { normal, selected };
		}

		internal static void ClearIcons()
		{
			Icons.Clear();
		}

		/// <summary>True when the subclass could be generated, so rows can carry icons.</summary>
		internal static bool CanDrawIcons
		{
			get { return GeneratedConstructor() != null; }
		}

		/// <summary>Builds the subclass once and returns its constructor, or null when that failed.</summary>
		private static ConstructorInfo GeneratedConstructor()
		{
			if (_generated) return _constructor;
			// This is set before trying, so an exception from Generate does not repeat the attempt
			// on every call.
			_generated = true;

			try
			{
				Type generated = Generate();

				// Compiles the drawing now instead of when a row is first drawn.
				RuntimeHelpers.PrepareMethod(generated.GetMethod("DrawItem", AnyInstance).MethodHandle);

				_constructor = generated.GetConstructor(ConstructorParameters());
			}
			catch (Exception ex)
			{
				_constructor = null;
				Log.Write("Main menu icons off, using NativeUI's own buttons: " + ex);
			}
			return _constructor;
		}

		/// <summary>A subclass of NativeUI's button whose drawing also prints the icon and fits the text around it.</summary>
		private static Type Generate()
		{
			Type baseType = typeof(Item.Button);
			ConstructorInfo baseConstructor = baseType.GetConstructor(new Type[]
				{ typeof(Menu), typeof(string), typeof(string), typeof(bool), typeof(Menu) });
			// Draw must stay public and static, because the generated type lives in a different
			// assembly and calls it directly.
			MethodInfo drawing = typeof(IconButton).GetMethod("Draw");

			// Run access builds the assembly in memory only. It is never written to disk.
			var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(
				new AssemblyName("IVVaultMenu.Sections"), AssemblyBuilderAccess.Run);
			var module = assembly.DefineDynamicModule("IVVaultMenu.Sections");
			TypeBuilder type = module.DefineType("GeneratedSection",
				TypeAttributes.Public | TypeAttributes.Sealed, baseType);

			// Only the constructor that gives the title, the description and the nested menu.
			ConstructorBuilder ctor = type.DefineConstructor(MethodAttributes.Public,
				CallingConventions.Standard, ConstructorParameters());
			ILGenerator il = ctor.GetILGenerator();
			// Arguments are passed on in order (this, menu, title, description), then true, then
			// nested, to match the base constructor (Menu, string, string, bool, Menu).
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Ldarg_2);
			il.Emit(OpCodes.Ldarg_3);
			il.Emit(OpCodes.Ldc_I4_1); // the base constructor's flag, always true
			// Ldarg_0 to Ldarg_3 are the only short forms, so argument 4 needs Ldarg_S.
			il.Emit(OpCodes.Ldarg_S, (byte)4);
			il.Emit(OpCodes.Call, baseConstructor);
			il.Emit(OpCodes.Ret);

			// Virtual without NewSlot takes over the base's virtual DrawItem only if the name and
			// parameter types match exactly. Otherwise it becomes a new method that is never
			// called.
			MethodBuilder method = type.DefineMethod("DrawItem",
				MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig,
				typeof(void), new Type[]
				{
					typeof(GraphicsEventArgs), typeof(Drawing.PointF), typeof(Drawing.SizeF)
				});

			// Draw(this, args, position, size) takes the place of NativeUI's own drawing.
			ILGenerator body = method.GetILGenerator();
			// this goes first, so the generated row arrives as Draw's item.
			body.Emit(OpCodes.Ldarg_0);
			body.Emit(OpCodes.Ldarg_1);
			body.Emit(OpCodes.Ldarg_2);
			body.Emit(OpCodes.Ldarg_3);
			body.Emit(OpCodes.Call, drawing);
			body.Emit(OpCodes.Ret);

			return type.CreateType();
		}

		private static Type[] ConstructorParameters()
		{
			return new Type[] { typeof(Menu), typeof(string), typeof(string), typeof(Menu) };
		}

		/// <summary>Draws a row for the generated subclass, falling back to the text alone when its icon cannot be drawn.</summary>
		public static void Draw(Item.Button item, GraphicsEventArgs args, Drawing.PointF position, Drawing.SizeF size)
		{
			// A row that failed once is drawn without its icon from then on.
			bool icon = !Failed.Contains(item) && Icons.ContainsKey(item);
			try
			{
				DrawRow(item, args.Graphics, position, size, icon);
				return;
			}
			catch (Exception ex)
			{
				// HashSet.Add is true only the first time, so each row is logged once rather than
				// on every frame.
				if (Failed.Add(item)) Log.Write("Main menu icon not drawn for \"" + item.TitleText + "\", showing the text alone: " + ex.Message);
				if (!icon) return; // already drawn without an icon, nothing to fall back to
			}

			// This is a second attempt without the icon, after drawing with it threw.
			try { DrawRow(item, args.Graphics, position, size, false); }
			catch { } // a row that cannot be drawn at all stays blank
		}
	}
}
