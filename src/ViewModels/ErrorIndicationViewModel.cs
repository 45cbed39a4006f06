/*
 * Wraps an error indication value for display, giving a short label and a long label that adds its
 * current threshold; ToString returns the long form.
 */
using MineTra.Transmitters;

namespace MineTra.ViewModels
{
    public class ErrorIndicationViewModel
    {
        public ErrorIndication ErrorIndication { get; set; }

        public ErrorIndicationViewModel(ErrorIndication errorIndication) 
        {
            ErrorIndication = errorIndication;
        }

        public string DisplayName
        {
            get
            {
                if (ErrorIndication == ErrorIndication.DownScale)
                {
                    return $"{DisplayNameShort} (<= 3,6 mA)";
                }

                // Every value other than DownScale is shown as upscale with the 21 mA threshold,
                // matching DisplayNameShort.
                return $"{DisplayNameShort} (>= 21 mA)";
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public string DisplayNameShort
        {
            get
            {
                if (ErrorIndication == ErrorIndication.DownScale)
                {
                    return "Downscale";
                }

                return "Upscale";
            }
        }
    }
}
