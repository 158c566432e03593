using telvelio.shared;

namespace telvelio.bridgeservice
{
	class Message
	{
        /// <summary>
        /// The title of the message
        /// </summary>
		public string Title = string.Empty;

        /// <summary>
        /// The text of the message
        /// </summary>
        public string Text = string.Empty;

        /// <summary>
        /// The web url responsible for showing this message
        /// </summary>
		public string Url = string.Empty;

        /// <summary>
        /// An url to an image shown beside the message
        /// </summary>
        public string ImageUrl = string.Empty;

        /// <summary>
        /// The copyright for the message image
        /// </summary>
        public string ImageCopyright = string.Empty;
	}
}
