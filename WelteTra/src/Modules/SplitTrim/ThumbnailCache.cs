/*
 * ThumbnailViewModels is a list of thumbnail view models whose Add, Insert, Remove and RemoveAt
 * take a private lock around the base List operation. SynchronousData writes each item's track
 * in/out and content in/out to the console. CacheImg pairs a cache key with an open FileStream
 * that it disposes.
 */
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace WelteTra.Modules.SplitTrim {
    /// <summary>
    /// 缩略图
    /// </summary>
    public class ThumbnailViewModels : List<ThumbnailVM> {
        /// <summary>
        /// Only the four hiding mutators take this lock. Reads, enumeration, and any call made
        /// through a List&lt;ThumbnailVM&gt; or IList reference bypass it, because the methods are
        /// declared new rather than override.
        /// </summary>
        readonly object _lock = new object();

        public new void Add(ThumbnailVM item) {
            lock (_lock) {
                base.Add(item);
            }
        }

        public new void Insert(int index, ThumbnailVM item) {
            lock (_lock) {
                base.Insert(index, item);
            }
        }

        public new void Remove(ThumbnailVM item) {
            lock (_lock) {
                base.Remove(item);
            }
        }

        public new void RemoveAt(int index) {
            lock (_lock) {
                base.RemoveAt(index);
            }
        }

        private void PrintInfo() {
            Console.WriteLine();
            for (int i = 0; i < Count; i++) {
                Console.WriteLine("trackIn:{0},trackOut:{1},contentIn:{2},contentOut:{3}",
                    this[i].TrackIn,
                    this[i].TrackOut,
                    ((ContentBase)this[i].ClipContent).In,
                    ((ContentBase)this[i].ClipContent).Out
                    );
            }
        }

        /// <summary>
        /// Prints one line per item, with TrackIn and TrackOut and the In and Out of ClipContent
        /// cast to ContentBase.
        /// </summary>
        public void SynchronousData() {
            Console.WriteLine();
            for (int i = 0; i < Count; i++) {
                Console.WriteLine("sNo:{0},eNo:{1},in:{2},out:{3}",
                    this[i].TrackIn,
                    this[i].TrackOut,
                    ((ContentBase)this[i].ClipContent).In,
                    ((ContentBase)this[i].ClipContent).Out);
            }
        }
    }

    /// <summary>
    /// 缩略图缓存
    /// </summary>
    public class CacheImg : IDisposable {
        public string CacheKey { get; set; }

        public FileStream CacheStream { get; set; }

        /// <summary>
        /// A null stream is skipped. The property still refers to the disposed stream afterwards.
        /// </summary>
        public void Dispose() {
            if (CacheStream == null)
                return;
            else
                CacheStream.Dispose();
        }


    }
}
