/*
 * Lists the broad media categories a file can be sorted into, with Unknown first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Storage;

namespace RensaTix.Helpers;

public enum FileMediaKind { Unknown, Image, Video, Audio, Document, Archive, Code }
