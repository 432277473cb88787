// Stand-in for the Xbox 360 controller, for machines that have none. It attaches one SDL virtual
// game controller, which MonoGame's own GamePad code then sees as pad One, and sets its buttons
// from the keyboard: Z = A, X = B, C = X, Return = Start, Backspace = Back, Q = LeftShoulder,
// E = RightShoulder, arrow keys = D-pad. Hold lets a caller (the tests) hold a button as well.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PuzzleDeFusionXbox360
{
	public class VirtualPad : GameComponent
	{
		const string SdlLibrary = "libSDL2-2.0.so.0";

		// SDL_GameControllerButton order: A, B, X, Y, Back, Guide, Start, LeftStick, RightStick,
		// LeftShoulder, RightShoulder, DPad Up, Down, Left, Right.
		static readonly Buttons[] buttonOrder = new Buttons[]
		{
			Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
			Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
			Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
		};

		// SDL scancodes of the keys in the same order; 0 (unknown) is never pressed.
		static readonly int[] buttonKeys = new int[] { 29, 27, 6, 0, 42, 0, 40, 0, 0, 20, 8, 82, 81, 80, 79 };

		static readonly bool[] heldButtons = new bool[buttonOrder.Length];

		[StructLayout(LayoutKind.Sequential)]
		struct SDL_VirtualJoystickDesc
		{
			public ushort version;
			public ushort type;
			public ushort naxes;
			public ushort nbuttons;
			public ushort nhats;
			public ushort vendor_id;
			public ushort product_id;
			public ushort padding;
			public uint button_mask;
			public uint axis_mask;
			public IntPtr name;
			public IntPtr userdata;
			public IntPtr Update;
			public IntPtr SetPlayerIndex;
			public IntPtr Rumble;
			public IntPtr RumbleTriggers;
			public IntPtr SetLED;
			public IntPtr SendEffect;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void UpdateCallback(IntPtr userdata);

		[DllImport(SdlLibrary)]
		static extern int SDL_JoystickAttachVirtualEx(ref SDL_VirtualJoystickDesc desc);

		[DllImport(SdlLibrary)]
		static extern IntPtr SDL_JoystickOpen(int deviceIndex);

		[DllImport(SdlLibrary)]
		static extern void SDL_JoystickClose(IntPtr joystick);

		[DllImport(SdlLibrary)]
		static extern int SDL_JoystickInstanceID(IntPtr joystick);

		[DllImport(SdlLibrary)]
		static extern int SDL_NumJoysticks();

		[DllImport(SdlLibrary)]
		static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);

		[DllImport(SdlLibrary)]
		static extern int SDL_JoystickDetachVirtual(int deviceIndex);

		[DllImport(SdlLibrary)]
		static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

		[DllImport(SdlLibrary)]
		static extern IntPtr SDL_GetKeyboardState(out int numkeys);

		[DllImport(SdlLibrary)]
		static extern IntPtr SDL_GetError();

		/// <summary>Lets SDL read its devices, so that GamePad.GetState sees the latest buttons.</summary>
		[DllImport(SdlLibrary)]
		public static extern void SDL_PumpEvents();

		// Kept here so that the garbage collector never frees what SDL calls.
		UpdateCallback updateCallback;
		IntPtr joystick;

		public VirtualPad(Game game)
			: base(game)
		{
			updateCallback = new UpdateCallback(SetButtons);

			SDL_VirtualJoystickDesc desc = new SDL_VirtualJoystickDesc();
			desc.version = 1;
			desc.type = 1; // SDL_JOYSTICK_TYPE_GAMECONTROLLER
			desc.nbuttons = (ushort)buttonOrder.Length;
			desc.button_mask = (1u << buttonOrder.Length) - 1;
			desc.name = Marshal.StringToHGlobalAnsi("Virtual Pad");
			desc.Update = Marshal.GetFunctionPointerForDelegate(updateCallback);

			int deviceIndex = SDL_JoystickAttachVirtualEx(ref desc);
			if(deviceIndex < 0)
			{
				throw new InvalidOperationException("SDL could not attach the virtual pad: " + Marshal.PtrToStringAnsi(SDL_GetError()));
			}
			joystick = SDL_JoystickOpen(deviceIndex);
		}

		/// <summary>Unplugs the pad.</summary>
		protected override void Dispose(bool disposing)
		{
			if(joystick != IntPtr.Zero)
			{
				int instance = SDL_JoystickInstanceID(joystick);
				int deviceIndex = 0;
				while(deviceIndex < SDL_NumJoysticks())
				{
					if(SDL_JoystickGetDeviceInstanceID(deviceIndex) == instance)
					{
						SDL_JoystickDetachVirtual(deviceIndex);
					}
					deviceIndex++;
				}
				SDL_JoystickClose(joystick);
				joystick = IntPtr.Zero;
			}
			base.Dispose(disposing);
		}

		/// <summary>Holds a button down (true) or lets it go (false), beside the keyboard.</summary>
		public static void Hold(Buttons button, bool held)
		{
			heldButtons[Array.IndexOf(buttonOrder, button)] = held;
		}

		// SDL calls this in every event pump.
		void SetButtons(IntPtr userdata)
		{
			int numkeys;
			IntPtr keys = SDL_GetKeyboardState(out numkeys);
			int counter = 0;
			while(counter < buttonOrder.Length)
			{
				bool pressed = heldButtons[counter] || (buttonKeys[counter] > 0 && Marshal.ReadByte(keys, buttonKeys[counter]) != 0);
				SDL_JoystickSetVirtualButton(joystick, counter, (byte)(pressed ? 1 : 0));
				counter++;
			}
		}
	}
}
