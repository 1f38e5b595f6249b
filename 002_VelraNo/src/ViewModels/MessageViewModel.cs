/*
 * Holds the text of a transient message that stays up for a set duration. ManageLifetimeAsync
 * waits that duration, which Cancel can end early. Either way, it then runs the caller's
 * completion callback on the UI thread and disposes the cancellation source.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using VelraNo.Utils;
using eqy = daa.eqy;

namespace VelraNo.ViewModels;

public class MessageViewModel : INotifyPropertyChanged
{
	private string _text;

	private readonly TimeSpan _displayDuration;

	private CancellationTokenSource _cancellationTokenSource;

	public event PropertyChangedEventHandler PropertyChanged;

	public string Text
	{
		get
		{
			return _text;
		}
		set
		{
			// Raises PropertyChanged only on a real change, so bindings don't refresh when the
			// same text is set again.
			if (_text != value)
			{
				_text = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(eqy.aed()));
			}
		}
	}

	public TimeSpan DisplayDuration => _displayDuration;

	public MessageViewModel(string text, TimeSpan displayDuration)
	{
		Text = text;
		_displayDuration = displayDuration;
		_cancellationTokenSource = new CancellationTokenSource();
	}

	public async Task ManageLifetimeAsync(Func<MessageViewModel, Task> onCompletedAsync)
	{
		try
		{
			try
			{
				// Cancel makes this delay throw. The catch below logs it and lets the finally
				// block run the completion callback as on timeout.
				await Task.Delay(DisplayDuration, _cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				DebugLog.Log(eqy.Crz() + Text + eqy.CSA(), eqy.CSa(), eqy.CSB());
			}
		}
		finally
		{
			// Hands the callback to the UI thread so it can touch bound collections. The callback
			// finishes before the token source is disposed.
			await Dispatcher.UIThread.InvokeAsync(async () =>
			{
				if (onCompletedAsync != null)
				{
					await onCompletedAsync(this);
				}
			});
			_cancellationTokenSource.Dispose();
		}
	}

	public void Cancel()
	{
		_cancellationTokenSource?.Cancel();
	}
}
