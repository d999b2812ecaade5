/*
 * Generic wrapper that each HTTP reply in WebService is first read as, plus the app version and
 * update-settings models.
 */
using System;

namespace MyBenefits.Services.Models
{
    public class RootModel<T>
    {
        public string message { get; set; }

        /// <summary>
        /// Callers test this before reading model; on error most of them return a new model
        /// carrying the message.
        /// </summary>
        public bool didError { get; set; }

        /// <summary>
        /// Only GetCarrierInfo reads errorMessage; the other error paths use message.
        /// </summary>
        public string errorMessage { get; set; }

        public T model { get; set; }

    }
    public class VersionModal
    {
        public string appName { get; set; }
        public string environment { get; set; }
        public string presentVersion { get; set; }
        public DateTime dateOfRelease { get; set; }
        /// <summary>
        /// The parameterless GetLatestAppVersion returns only this field.
        /// </summary>
        public string others { get; set; }
    }

    public class UpdateOthersModal
    {
        public string urlToLoad { get; set; }

        public string TryOtherLogin { get; set; }
        public bool retailer { get; set; }
        public bool UPC { get; set; }
        public bool Scanner { get; set; }
        public string others { get; set; }
        public string infoPopUpHeader { get; set; }
        public string infoPopUpContent { get; set; }
        public string UPCContent { get; set; }
        public string UPCHeader { get; set; }
    }
}
