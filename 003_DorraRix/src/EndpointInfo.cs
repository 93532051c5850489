namespace DorraRix {
	/**
	 * Holds the state data of an endpoint.
	 */
	public class EndpointInfo {

		private string _ID;
		private string _name;

		/**
		 * Gets the ID of the endpoint.
		 */
		public string ID {
			get { return _ID; }
			set { _ID = value; }
		}

		/**
		 * Gets the name of the endpoint.
		 */
		public string name {
			get { return _name; }
			set { _name = value; }
		}

		public EndpointInfo(string ID) {
			this.ID = ID;
			this.name = string.Empty;
		}

	}

}
