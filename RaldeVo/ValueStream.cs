/*
 * Holds 100 decimal slots and a Tag, with clearing, copying and slot-by-slot addition, but no
 * frequency or XML.
 */
namespace RaldeVo {
	public class ValueStream {
		public object Tag;
		public decimal[] Data;

		public ValueStream() {
			Data = new decimal [100];
			Reset();
		}
		public void Reset() {
			Tag = null;
			for (int i=0; i<Data.Length; i++) {
				Data[i] = 0;
			}
		}
		/// <summary>
		/// Tag is not copied.
		/// </summary>
		public ValueStream Clone() {
			ValueStream o_result = new ValueStream();
			for (int i=0; i<Data.Length; i++) {
				o_result.Data[i] = Data[i];
			}
			return o_result;
		}
		public void Accumulate(ValueStream that) {
			for (int i=0; i<Data.Length; i++) {
				Data[i] = Data[i] + that.Data[i];
			}
		}
	}
}
