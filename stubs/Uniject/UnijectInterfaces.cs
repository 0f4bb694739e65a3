// Uniject (the dependency-injection library Unibill is built on): the interfaces the project held, as it held them.
using System;
using System.IO;
using UnityEngine;

namespace Uniject
{
	public interface IResourceLoader
	{
		/// <summary>
		/// TextReader is IDisposable; dispose what this returns once read.
		/// </summary>
		TextReader openTextFile(string path);
	}

	public interface IUtil
	{
		T[] getAnyComponentsOfType<T>() where T : class;
		string loadedLevelName();
		RuntimePlatform Platform { get; }
		bool IsEditor { get; }
		string persistentDataPath { get; }
		DateTime currentTime { get; }
	}
}
