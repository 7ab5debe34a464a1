/*
 * Holds one scan result as a code string and a type string, both readable and writable after
 * construction.
 */
namespace BarcodeScanner.Views
{
    public class ScannedResult
    {
        private string resultCode;

        private string resultType;

        /// <summary>
        /// Leaves both values null until the setters assign them.
        /// </summary>
        public ScannedResult() {}

        public ScannedResult(string _resultCode, string _resultType)
        {
            resultCode = _resultCode;
            resultType = _resultType;
        }

        public string ResultCode
        {
            get => resultCode;
            set => resultCode = value; 
        }

        public string ResultType
        {
            get => resultType;
            set => resultType = value; 
        }
    }
}
