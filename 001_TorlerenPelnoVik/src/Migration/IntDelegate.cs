namespace Torleren.PelnoVik.Migration
{
	    // Delegate events
    public delegate void IntEvent(int count);

}
