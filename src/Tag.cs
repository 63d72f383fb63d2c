namespace DeviceSDK {
	/// <summary>
	/// The abstract base of every tag code: <see cref="DeviceSDK.Barcode"/>, <see cref="DeviceSDK.ID64"/> and <see cref="DeviceSDK.UnknownTag"/>.
	/// </summary>
	public abstract class Tag {
		/// <summary>
		/// Gets the unique ID of the tag.
		/// </summary>
		public abstract string Id {
			get;
		}
	}
}
