/*
 * Pairs a TemperatureUnit with its display symbol and converts both ways between the four units
 * and K, °C, °F and °R.
 */
using MineTra.Utilities;

namespace MineTra.ViewModels {
	public class TemperatureUnitViewModel {
		/// <summary>
		/// An unrecognized symbol assigns nothing, leaving Unit at the enum's default value.
		/// </summary>
		public TemperatureUnitViewModel(string unit) {
			if (unit == "K") Unit = TemperatureUnit.Kelvin;
			else if (unit == "°C") Unit = TemperatureUnit.Celcius;
			else if (unit == "°F") Unit = TemperatureUnit.Fahrenheit;
			else if (unit == "°R") Unit = TemperatureUnit.Rankine;
		}

		public TemperatureUnitViewModel(TemperatureUnit unit) {
			Unit = unit;
		}

		public string DisplayName { get { return GetDisplayName(Unit); } }

		public override string ToString() {
			return GetDisplayName(Unit);
		}

		/// <summary>
		/// Any unit outside the four listed yields "?".
		/// </summary>
		public static string GetDisplayName(TemperatureUnit unit) {
			if (unit == TemperatureUnit.Kelvin) return "K";
			else if (unit == TemperatureUnit.Celcius) return "°C";
			else if (unit == TemperatureUnit.Fahrenheit) return "°F";
			else if (unit == TemperatureUnit.Rankine) return "°R";
			else return "?";
		}
		public TemperatureUnit Unit { get; set; }

	}
}
