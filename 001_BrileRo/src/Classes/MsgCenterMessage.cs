/*
 * Declares an internal class that has only an empty public constructor.
 */
namespace BrileRo.Classes
{
    class MsgCenterMessage
    {
		public MsgCenterMessage() {
		}
	}
}
