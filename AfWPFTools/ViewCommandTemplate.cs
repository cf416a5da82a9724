using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// <see cref="PluginViewUserControlBase" />对象使用此类的实例来创建<see cref="ViewCommand" />实例，如果这个值被设置<see cref="PluginViewUserControlBase" />忽略所有的手动添加的命令
	/// </summary>
	public class ViewCommandTemplate
	{
		/// <summary>
		/// 源上下文，当由哪个上下文创建<see cref="PluginViewUserControlBase" />，将会使用上下文的标识.
		/// </summary>
		public string SourceContext
		{
			// All four are plain auto-properties with no change notification or validation, so any
			// of them may be null.
			set; get;
		}

		/// <summary>
		/// 命令的宿主可以是某个窗体或者用户控件
		/// </summary>
		public Type HostType
		{
			set; get;
		}

		/// <summary>
		/// HostType和HostName二选一进行设置即可
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string HostName
		{
			set; get;
		}

		/// <summary>
		/// 实际创建<see cref="ViewCommand" />的模板
		/// </summary>
		public FrameworkTemplate Template
		{
			set; get;
		}
	}
}
