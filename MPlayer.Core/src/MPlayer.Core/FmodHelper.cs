/*
 * Wraps common FMOD calls. GetCommand turns an FMOD getter with a ref parameter into a returned
 * value and passes its RESULT to Utility.ErrorCheck. InitSystem creates a system and rejects
 * versions below a fixed minimum. Outputs uses it to list the output drivers once and cache them,
 * closing and releasing the temporary system in a finally block.
 */
#region Usings

using System.Collections.Generic;
using System.Text;
using FMOD;
using MPlayer.Common;

#endregion

namespace MPlayer.Core
{
	public static class FmodHelper
	{
		#region Public Methods

		/// <summary>
		///   Gets the output mode name.
		/// </summary>
		/// <param name="system"></param>
		/// <param name="driverId"></param>
		/// <returns></returns>
		public static string GetOutputName(this FMOD.System system, int driverId)
		{
			var buf = new StringBuilder(256);
			var guid = new GUID();
			Utility.ErrorCheck(system.getDriverInfo(driverId, buf, 256, ref guid));
			return buf.ToString();
		}

		#endregion

		#region Internal  Methods

		internal delegate RESULT FmodGetDelegate<T>(ref T param);

		internal static T GetCommand<T>(this FmodGetDelegate<T> getDelegate)
		{
			// default(T) is only a starting value, which the getter overwrites through the ref
			// parameter.
			var value = default(T);
			Utility.ErrorCheck(getDelegate(ref value));
			return value;
		}

		internal static void InitSystem(out FMOD.System system)
		{
			system = GetCommand<FMOD.System>(Factory.System_Create);
			uint version = GetCommand<uint>(system.getVersion);
			// The error message formats both version numbers in hexadecimal.
			if (version < 0x00042200)
			{
				throw new FmodException(string.Format(
					"Error! You are using an old version of FMOD {0}. This program requires {1}.", version.ToString("X"),
					0x00042200.ToString("X")));
			}
		}

		/// <summary>
		/// As an extension method it can be called on a null reference; null is skipped, so the
		/// finally block in Outputs can call it even when system creation threw.
		/// </summary>
		public static void CloseAndRelease(this FMOD.System system)
		{
			if (system != null)
			{
				Utility.ErrorCheck(system.close());
				Utility.ErrorCheck(system.release());
			}
		}

		#endregion

		#region Private Static Fields

		private static List<Output> _outputs;

		#endregion

		#region Internal Static Properties

		/// <summary>
		///   Gets the outputs.
		/// </summary>
		/// <value></value>
		public static List<Output> Outputs
		{
			get
			{
				if (_outputs == null)
				{
					var outputs = new List<Output>();
					FMOD.System system = null;
					try
					{
						InitSystem(out system);

						int numDrivers = GetCommand<int>(system.getNumDrivers);
						for (int id = 0; id < numDrivers; id++)
						{
							outputs.Add(new Output {Id = id, Name = GetOutputName(system, id)});
						}
						// If anything throws, _outputs stays null, so the next access retries the
						// enumeration.
						_outputs = outputs; // kept only when the whole list is read
					}
					finally
					{
						system.CloseAndRelease();
					}
				}

				return _outputs;
			}
		}

		#endregion
	}
}
