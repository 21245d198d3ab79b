// Seed data of the backend stand-in (BackendServer): one organisation, its departments and its
// people, read from backend-seed.json beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Stubs
{
    public class BackendSeed
    {
        public BackendOrganization organization { get; set; }
        public List<BackendDepartment> departments { get; set; } = new List<BackendDepartment>();
        public List<BackendPerson> people { get; set; } = new List<BackendPerson>();

        public BackendDepartment Department(int id) => departments.FirstOrDefault(d => d.id == id);

        internal static BackendSeed Load()
        {
            var dirs = new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(BackendSeed).Assembly.Location) };
            var file = dirs.Where(d => !string.IsNullOrEmpty(d))
                .Select(d => Path.Combine(d, "backend-seed.json"))
                .FirstOrDefault(File.Exists);
            if (file == null)
            {
                throw new FileNotFoundException("backend-seed.json not found beside the stubs assembly");
            }
            return JsonConvert.DeserializeObject<BackendSeed>(File.ReadAllText(file));
        }
    }

    public class BackendOrganization
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class BackendDepartment
    {
        public int id { get; set; }
        public string name { get; set; }
        public string full_name { get; set; }
    }

    /// <summary>One person; each staff entry is a post (department and job title) they hold.</summary>
    public class BackendPerson
    {
        public int uid { get; set; }
        public string tim_uid { get; set; }
        public string real_name { get; set; }
        public string phone { get; set; }
        public string avatar_url { get; set; }
        public List<BackendStaff> staff { get; set; } = new List<BackendStaff>();

        /// <summary>The first post's job title.</summary>
        public string job_title => staff.FirstOrDefault()?.job_title ?? "";
    }

    public class BackendStaff
    {
        public int department_id { get; set; }
        public string job_title { get; set; }
    }
}
