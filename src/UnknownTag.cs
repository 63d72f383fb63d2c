namespace DeviceSDK {
	/// <summary>
	/// This class represents any tags that this SDK does not currently know how to decode.  Developers will most likely never need to create a new UnknownTag since this is intended mostly for internal use.
	/// </summary>
	public class UnknownTag : Tag {

		private string _tagData;
		private string _tagType;


		/// <summary>
		/// Creates an unknown tag.
		/// </summary>
		/// <param name="tagType">The tag type.</param>
		/// <param name="tagData">The unknown tag data.</param>
		public UnknownTag(string tagType, string tagData) {
			// Both values are stored as given, with no null check.
			_tagType = tagType;
			_tagData = tagData;
		}


		/// <summary>
		/// This function always returns the string value of the unknown tag.  This implementation overrides the method defined by the <see cref="DeviceSDK.Tag"/> abstract class.
		/// </summary>
		public override string Id {
			get {
				// Id ignores the type, so unknown tags of different types with the same data share
				// an Id. Compare TagType too when that matters.
				return _tagData; 
			}
		}

		/// <summary>
		/// The type of unknown tag.
		/// </summary>
		public string TagType {
			get {
				return _tagType;
			}
		}


	}
}
