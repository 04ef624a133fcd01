/*
 * Declares the class ArrowFlat, which has no fields or methods.
 */
namespace BelnoRix.Gui
{
    public class ArrowFlat
    {
	    
    } 
}
