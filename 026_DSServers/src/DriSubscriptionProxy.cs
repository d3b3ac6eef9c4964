/*
 * Wraps one tag as a subscription on a data source and keeps the tag name in a 255-byte unmanaged
 * buffer for the object's lifetime. Subscribe and Unsubscribe only enqueue tasks obtained from the
 * data source, and Dispose frees the buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.DSServers;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using ITag = Torleren.Platform.PSI.Server.ITag;
using ISubscription = Torleren.Platform.PSI.Server.ISubscription;
using Torleren.Platform.Tasks;

public class DriSubscriptionProxy : SubscriptionProxy, IDisposable
{
	private IntPtr m_tagName;

	private ITag m_tag;

	private DataSource m_dataSource;

	private bool m_isAlarmed;

	private bool m_isTrended;

	public ITag Tag => this.m_tag;

	public unsafe DriSubscriptionProxy(ITag tag, [MarshalAs(UnmanagedType.U1)] bool isAlarmed, [MarshalAs(UnmanagedType.U1)] bool isTrended, DataSource dataSource, ITaskQueue taskQueue)
		: base(tag.Name, "", dataSource, taskQueue)
	{
		this.m_tag = tag;
		this.m_isAlarmed = isAlarmed;
		this.m_isTrended = isTrended;
		this.m_dataSource = dataSource;
		// The same size of 255 is passed to the copy below, so the buffer and the copy's limit
		// stay in step.
		this.m_tagName = Marshal.AllocHGlobal(255);
		UpdateManager.MarshalStringToUnMan(this.m_tag.Name, (sbyte*)(void*)this.m_tagName, 255);
	}

	public void Subscribe(uint pollRate)
	{
		IList<PSIAttribute> list = new List<PSIAttribute>(2);
		// The cast from uint to int is unchecked by default, so a rate above int.MaxValue, such as
		// 4294967295, arrives as -1.
		PSIAttribute pollRateAttribute = new PSIAttribute(AttributeId.PollRate, new PSIValue<int>((int)pollRate), required: true);
		list.Add(pollRateAttribute);
		PSIAttribute lookupNameAttribute = new PSIAttribute(AttributeId.DoLookupName, new PSIValue<bool>(newValue: false), required: false);
		list.Add(lookupNameAttribute);
		((BaseTask)this.m_dataSource.Subscribe(this, list, active: true)).Enqueue();
	}

	public void Unsubscribe()
	{
		((BaseTask)this.m_dataSource.Unsubscribe(this)).Enqueue();
	}

	private void FreeTagName()
	{
		Marshal.FreeHGlobal(this.m_tagName);
		// Setting the pointer to zero means a second Dispose passes IntPtr.Zero, which FreeHGlobal
		// ignores.
		this.m_tagName = IntPtr.Zero;
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.FreeTagName();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
