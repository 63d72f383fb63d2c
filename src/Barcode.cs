namespace DeviceSDK {
	/// <summary>
	/// Represents a barcode tag.  This class inherits from the abstract <see cref="DeviceSDK.Tag"/> class.
	/// </summary>
	public class Barcode : Tag {
		/// <summary>
		/// Stored as given, null or empty included, and returned unchanged by Id.
		/// </summary>
		private string _tagData;

		/// <summary>
		/// Constructor for the barcode tag.
		/// </summary>
		/// <param name="tagData">The barcode string value (UTF8 encoded).</param>
		public Barcode(string tagData)
			: base() {

			_tagData = tagData;
		}

		/// <summary>
		/// Gets the unqiue ID for a barcode tag.  This class overrides the implementation within the abstract <see cref="DeviceSDK.Tag"/> base class.
		/// </summary>
		public override string Id {
			get {
				// Two scans of the same barcode give equal Ids.
				return _tagData;
			}
		}

	}
}
