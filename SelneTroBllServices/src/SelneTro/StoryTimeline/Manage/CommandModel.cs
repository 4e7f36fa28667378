/*
 * MemortyUtil reads installed and currently available physical memory through WMI and formats both
 * in gigabytes. CommandModel collects IAction items through its Add overloads and carries flags
 * that tell CommandManage how to queue it. CreateJson then turns the items into one JSON string
 * through CommandBuilder, and JsonContent exposes that string. CreateJson reads the list once, so
 * it has to run after every Add call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using SelneTro.Bll.Factoty;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using GalaSoft.MvvmLight.Messaging;

namespace SelneTro.StoryTimeline.Manage
{
	public class MemortyUtil
	{

		/// <summary>
		/// get the memorty info
		/// </summary>
		/// <returns></returns>
		public static string GetMemory()
		{
			// Sums Capacity over every Win32_PhysicalMemory instance, rounding each module to one
			// decimal before adding it.
			ManagementClass mc = new ManagementClass("Win32_PhysicalMemory");
			ManagementObjectCollection moc1 = mc.GetInstances();
			double availableSize = 0;
			double totalSzie = 0;
			foreach (ManagementObject mo in moc1)
			{
				// Capacity is in bytes; the first two divisions are integer and the last is
				// floating, e.g. 8589934592 → 8388608 → 8192 → 8.0.
				totalSzie += Math.Round(long.Parse(mo.Properties["Capacity"].Value.ToString()) / 1024 / 1024 / 1024d, 1);
			}
			moc1.Dispose();
			mc.Dispose();

			//获取可用物理内存大小
			ManagementClass mos = new ManagementClass("Win32_PerfFormattedData_PerfOS_Memory");
			ManagementObjectCollection moc2 = mos.GetInstances();
			foreach (ManagementObject mo in moc2)
			{
				// AvailableMBytes is turned into gigabytes, e.g. 3072 → 3.0.
				availableSize += Math.Round(long.Parse(mo.Properties["AvailableMBytes"].Value.ToString()) / 1024d, 1);
			}
			moc2.Dispose();
			mos.Dispose();
			// The second value is the available size and the third is total minus available.
			return string.Format("Total Memory size : {0}G  use memory size : {1}G  used memory size : {2}G", totalSzie.ToString(), availableSize.ToString(), (totalSzie - availableSize).ToString());

		}
	}

	public class CommandModel
	{
		private List<IAction> jsonContentList;

		private bool isBatchAdd;
		private bool isBatchDelete;
		private bool isDeleteAll;
		private bool isTextUpdate;
		private bool isVideoUpdate;
		private bool isSeek;

		private string jsonContent;

		public List<IAction> JsonContentList
		{
			get
			{
				return this.jsonContentList;
			}
		}

		public bool IsBatchAdd
		{
			get
			{
				return this.isBatchAdd;
			}
			set
			{
				this.isBatchAdd = value;
			}
		}

		public bool IsBatchDelete
		{
			get
			{
				return this.isBatchDelete;
			}
			set
			{
				this.isBatchDelete = value;
			}
		}

		public bool IsDeleteAll
		{
			get
			{
				return this.isDeleteAll;
			}
			set
			{
				this.isDeleteAll = value;
			}
		}

		public bool IsTextUpdate
		{
			get
			{
				return this.isTextUpdate;
			}
			set
			{
				this.isTextUpdate = value;
			}
		}

		public bool IsVideoUpdate
		{
			get
			{
				return this.isVideoUpdate;
			}
			set
			{
				this.isVideoUpdate = value;
			}
		}

		public string JsonContent
		{
			get
			{
				return this.jsonContent;
			}
		}

		public bool IsSeek
		{
			get
			{
				return this.isSeek;
			}
			set
			{
				this.isSeek = value;
			}
		}

		/// <summary>
		/// CommandManage invokes this with the send result once this model's JSON has been sent; it
		/// is not invoked for seek models or empty JSON.
		/// </summary>
		public Action<bool> CallBlackAction { get; set; }//执行回调

		public CommandModel()
		{
			this.jsonContentList = new List<IAction>();
		}

		public void Add(JsonActionBase jsonActionContenet)
		{
			this.jsonContentList.Add(jsonActionContenet);
		}

		public void Add(List<IAction> jsonActionList)
		{
			this.jsonContentList.AddRange(jsonActionList);
		}

		public void Add(MovieCommand command, object content)
		{
			var item = new JsonActionBase(command, content);
			this.jsonContentList.Add(item);
		}

		/// <summary>
		/// IsSeek returns early and leaves JsonContent null, because seek models carry no JSON.
		/// IsBatchAdd is tested before IsBatchDelete, so batch-add wins when both flags are set.
		/// </summary>
		public void CreateJson()
		{
			if (IsSeek)
			{
				return;
			}

			string json = string.Empty;

			// Both batch forms collapse each action's Content into one list inside a single
			// action, e.g. three clip actions become one BatchAddClipUploadInfo action whose
			// Content holds three objects; the actions' own commands are dropped.
			if (IsBatchAdd)
			{
				var listContten = new List<object>();
				for (int i = 0; i < this.JsonContentList.Count; i++)
				{
					listContten.Add(this.JsonContentList[i].Content);
				}

				var content = new JsonActionBase(MovieCommand.BatchAddClipUploadInfo);
				content.Content = listContten;
				json = CommandBuilder.BuildMultActionCommand(new List<IAction> { content });
			}
			else if (IsBatchDelete)
			{
				var listContent = new List<object>();
				for (int i = 0; i < this.JsonContentList.Count; i++)
				{
					listContent.Add(this.jsonContentList[i].Content);
				}
				var content = new JsonActionBase(MovieCommand.BatchDeleteVideo);
				content.Content = listContent;
				json = CommandBuilder.BuildMultActionCommand(new List<IAction> { content });
			}
			else
			{
				// In the non-batch case the whole action list goes to CommandBuilder unchanged.
				json = CommandBuilder.BuildMultActionCommand(this.JsonContentList);
			}

			this.jsonContent = json;

		}

	}
}
