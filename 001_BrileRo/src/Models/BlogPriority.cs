/*
 * Two blog priority levels, numbered from 1 and stored as a short.
 */
namespace BrileRo.Models
{
	public enum BlogPriority : short
	{
		Normal = 1,
		High = 2
	}
}
