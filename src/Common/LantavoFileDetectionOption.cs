using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Options for detecting the properties of a scanned file.
    /// </summary>
    [DataContract]
    public class LantavoFileDetectionOption
    {
        #region Properties

        /// <summary>
        /// Job ID of the job template for scanning.
        /// </summary>
        [DataMember]
        public Guid TemplateId { get; private set; }

        /// <summary>
        /// Detect color pages; otherwise monochrome.
        /// </summary>
        [DataMember]
        public bool DetectColor { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="templateId">
        /// Job ID of the job template for scanning.
        /// </param>
        /// <param name="detectColor">
        /// Detect color pages; otherwise monochrome.
        /// </param>
        public LantavoFileDetectionOption(Guid templateId, bool detectColor)
        {
            // Both values are only stored; an empty Guid is not rejected here.
            TemplateId = templateId;
            DetectColor = detectColor;
        }

        #endregion
    }
}
