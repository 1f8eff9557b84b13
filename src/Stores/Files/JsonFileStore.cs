/*
 * Stores each item as an indented JSON file in one folder. Each file is named by formatting
 * FileNamePattern with the subject type's name and the item's NeptuneId. Commit writes these
 * files, get reads them back by id or reads every file of a type, and delete reads the items it is
 * about to remove so it can report them. Missing or unparsable files are logged and skipped where
 * they are read. The generic overloads pass typeof(T) to the Type-based methods and wrap the
 * result with StoreResult<T>.From.
 */
using quaritor.Neptune.Model;
using quaritor.Neptune.Store;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace quaritor.Neptune.Stores.Files
{

    public class JsonFileStore : INeptuneStore, ICommit, IGet, IDelete, IGetNIds
    {
        public EventSubjectController<StoreResult> StoreObserver { get; private set; } = new EventSubjectController<StoreResult>();
        public string FolderPath { get; private set; }
        public string FileNamePattern { get; private set; }
        /// <summary>
        /// With type Order and id 42 the default gives Order_42.json; with * in the id slot it
        /// becomes the search pattern Order_*.json for all Order files.
        /// </summary>
        public const string FILE_NAME_PATTERN = "{0}_{1}.json";

        public JsonFileStore(string folderPath, string fileNamePattern = FILE_NAME_PATTERN)
        {
            FolderPath = folderPath;
            FileNamePattern = fileNamePattern;
        }


        public async Task<StoreResult<T>> CommitAsync<T>(List<T> items, params object[] otherData)
        {
            var result = await CommitAsync(typeof(T), items.Cast<object>().ToList(), otherData);
            return StoreResult<T>.From(result);
        }

        /// <summary>
        /// Writes each file synchronously and returns a completed task. File.WriteAllText replaces
        /// an existing file, so committing the same id again overwrites it.
        /// </summary>
        public Task<StoreResult> CommitAsync(Type subjectType, List<object> items, params object[] otherData)
        {
            var fileTarget = OtherDataUtils.Get<FileTarget>(otherData);
            foreach (var item in items)
            {
                var json = JsonConvert.SerializeObject(item, Formatting.Indented);
                var id = NeptuneId.Value(item);
                var fileName = string.Format(FileNamePattern, subjectType.Name, id);
                File.WriteAllText(Path.Combine(FolderPath, fileName), json);
            }

            // The result lists the committed items only and does not split them into added and
            // updated.
            var result = new StoreResult
            {
                Items = items,
            };
            return Task.FromResult(result);
        }

        public Task<StoreResult<T>> DeleteAsync<T>(List<string> ids, params object[] otherData)
        {
            // Blocks on the Type-based delete, which itself runs synchronously.
            return Task.FromResult(StoreResult<T>.From(DeleteAsync(typeof(T), ids, otherData).Result));
        }

        public Task<StoreResult> DeleteAsync(Type subjectType, List<string>? ids, params object[] otherData)
        {
            // Loads the items before their files are removed, so the result can report what was
            // deleted; ids with no file are skipped there. No ids means every id of this type.
            ids ??= GetNIds(subjectType, otherData).Result;
            var deleted = GetAsync(subjectType, ids).Result.Items;
            foreach (var id in ids)
            {
                var fileName = string.Format(FileNamePattern, subjectType.Name, id);
                // File.Delete does not throw for an absent file, so ids with no file pass through
                // here without effect.
                File.Delete(Path.Combine(FolderPath, fileName));
            }

            var result = new StoreResult
            {
                Items = deleted,
                Deleted = deleted,
            };
            return Task.FromResult(result);
        }

        public async Task<StoreResult<T>> GetAsync<T>(List<string>? ids, params object[] otherData)
        {
            var result = await GetAsync(typeof(T), ids, otherData);
            return StoreResult<T>.From(result);
        }

        /// <summary>
        /// Reads every file in the folder that FileNamePattern names for subjectType.
        /// </summary>
        List<object> GetAllFromFolder(Type subjectType)
        {
            var files = Directory.GetFiles(FolderPath, string.Format(FileNamePattern, subjectType.Name, "*"));
            var subjects = new List<object>();
            foreach (var file in files)
            {
                var text = File.ReadAllText(file);
                // A parse failure is logged together with the file text, and that file is left out
                // of the result.
                try
                {
                    subjects.Add(JsonConvert.DeserializeObject(text, subjectType));
                }
                catch
                {
                    Logger.Debug($"{nameof(JsonFileStore)}.{nameof(GetAllFromFolder)}: {file} could not be parsed\n{text}");
                    continue;
                }
            }
            return subjects;
        }

        public Task<StoreResult> GetAsync(Type subjectType, List<string>? ids, params object[] otherData)
        {
            // A null ids list means load every file of this type in the folder.
            if (ids == null)
            {
                // Directory.GetFiles throws if FolderPath does not exist, whereas the id branch
                // below checks each file one by one.
                return Task.FromResult(new StoreResult
                {
                    Items = GetAllFromFolder(subjectType),
                });
            }
            else
            {
                var subjects = new List<object>();
                foreach (var id in ids)
                {
                    var fileName = string.Format(FileNamePattern, subjectType.Name, id);
                    var filePath = Path.Combine(FolderPath, fileName);

                    // A missing file is logged and skipped, so the result can hold fewer items
                    // than ids and follows the order of ids.
                    if (!File.Exists(filePath))
                    {
                        Logger.Debug($"{nameof(JsonFileStore)}.{nameof(GetAsync)}: {filePath} does not exist");
                        continue;
                    }
                    var text = File.ReadAllText(filePath);
                    try
                    {
                        subjects.Add(JsonConvert.DeserializeObject(text, subjectType));
                    }
                    catch
                    {
                        Logger.Debug($"{nameof(JsonFileStore)}.{nameof(GetAsync)}: {filePath} could not be parsed \n{text}");
                        continue;
                    }
                }
                var result = new StoreResult
                {
                    Items = subjects,
                };
                return Task.FromResult(result);
            }
        }

        /// <summary>
        /// Lists ids by reading and parsing every file of the type, so the cost grows with the
        /// number and size of the files.
        /// </summary>
        public Task<List<string>> GetNIds<T>(params object[] otherData)
        {
            return GetNIds(typeof(T), otherData);
        }

        public Task<List<string>> GetNIds(Type subjectType, params object[] otherData)
        {

            // Reads each file that FileNamePattern names for subjectType; files that cannot be
            // parsed are logged and left out.
            var files = Directory.GetFiles(FolderPath, string.Format(FileNamePattern, subjectType.Name, "*"));
            var ids = new List<string>();
            foreach (var file in files)
            {
                var text = File.ReadAllText(file);
                try
                {
                    // The id comes from NeptuneId.Value on the parsed object, not from the file
                    // name, so it reflects the file's content.
                    var id = NeptuneId.Value(JsonConvert.DeserializeObject(text, subjectType));
                    ids.Add(id);
                }
                catch
                {
                    Logger.Debug($"{nameof(JsonFileStore)}.{nameof(GetNIds)}: {file} could not be parsed \n{text}");
                }
            }
            return Task.FromResult(ids);
        }
    }
}
