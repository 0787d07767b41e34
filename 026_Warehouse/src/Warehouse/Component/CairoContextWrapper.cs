using Cairo;

namespace Warehouse.Component
{
	/**
	 * Envuelve un contexto de Cairo y, al liberarse, libera también el
	 * contexto y su surface hasta las referencias que tenían al envolverse.
	 */
	public class CairoContextWrapper : Context
	{
	    private readonly Context context;
	    private readonly uint initialReferenceCount;
		private readonly uint initialSurfaceReferenceCount;
		
	    public CairoContextWrapper(Context context) : base (context.Handle, true)
	    {
	        this.context = context;

		    this.initialReferenceCount = context.ReferenceCount;
		    this.initialSurfaceReferenceCount = context.Target.ReferenceCount;
	    }

		public new void Dispose()
	    {
		    context.Dispose();

			// The reference counts are brought back down to one below their counts at wrap time,
			// which releases the reference this wrapper and its base took.
			CairoExtensions.HardDispose(Target, initialSurfaceReferenceCount - 1);
		    CairoExtensions.HardDispose(    this, initialReferenceCount - 1);
		}
	}
}
