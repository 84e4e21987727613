/*
 * Brings a view model list into line with a model list by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	public class ViewModelUtils
	{
		public static void SyncViewModels< TModel, TViewModel >( List< TModel > models, List< TViewModel > viewModels, Func< TModel, TViewModel > construct, Action< TModel, TViewModel > update, Action< TViewModel > dispose = null )
		{
			// Surplus entries are disposed and removed from the end first: five view models for
			// three models drop indices 4 and 3, then indices 0 to 2 are updated in place.
			for ( int i = viewModels.Count - 1; i >= models.Count; i-- )
			{
				dispose?.Invoke( viewModels[ i ] );
				viewModels.RemoveAt( i );
			}

			for ( int i = 0; i < models.Count; i++ )
			{
				var model = models[ i ];

				TViewModel viewModel;
				if ( i < viewModels.Count )
				{
					viewModel = viewModels[ i ];
				}
				else
				{
					viewModel = construct( model );
					viewModels.Add( viewModel );
				}

				// Runs for every pair, including view models constructed just above.
				update( model, viewModel );
			}
		}
	}
}
