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
		    base.Dispose();
		}

		protected override void Dispose(bool disposing)
	    {
		    if (!disposing)
		    {
			    base.Dispose(disposing);
			    return;
		    }

			// The reference counts are brought back down to their counts at wrap time while the
			// context still lives; disposing the wrapped context then releases its own reference.
			CairoExtensions.HardDispose(Target, initialSurfaceReferenceCount - 1);
		    CairoExtensions.HardDispose(    this, initialReferenceCount);

		    context.Dispose();
		}
	}
}
