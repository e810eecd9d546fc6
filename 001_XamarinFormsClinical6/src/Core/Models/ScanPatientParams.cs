/*
 * Immutable inputs for a barcode scan tied to a patient uuid, with optional location coordinates
 * kept as strings.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class ScanPatientParams
    {
        public ScanPatientParams(string barCode, string patientUuid)
        {
            BarCode = barCode;
            PatientUuid = patientUuid;
        }
        /// <summary>
        /// Chains to the two-argument constructor. When that shorter overload is used instead,
        /// Longitude and Latitude stay null.
        /// </summary>
        public ScanPatientParams(string barCode, string patientUuid, string longitude, string latitude)
            : this(barCode, patientUuid)
        {
            Longitude = longitude;
            Latitude = latitude;
        }
        public string Longitude { get; }
        public string Latitude { get; }
        public string BarCode { get; }
        public string PatientUuid { get; }
    }
}
