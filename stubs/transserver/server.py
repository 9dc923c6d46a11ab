#!/usr/bin/env python3
"""Stand-in for the job server (TransServer) that the batches call: JSON over HTTP on loopback.

Its own small implementation, written from what TransClient sends and reads. Every answer is
computed from data.json (users, file servers, scenarios with their mime-type info, job lot
templates and lots, jobs to start with) and from the requests; settings come from stub.ini.
Jobs move by themselves from waiting (1) through running (2) to succeeded (3); stopped is 5.
Each request is logged on standard output.

    python3 stubs/transserver/server.py [stub.ini]
"""
import hashlib, io, json, os, shutil, sys, threading, time, uuid, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))


def read_ini(path):
    ini = {}
    for line in open(path, encoding='utf-8'):
        line = line.strip()
        if line and not line.startswith((';', '[')):
            key, value = line.split('=', 1)
            ini[key] = value
    return ini


INI = read_ini(sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, 'stub.ini'))
DATA = json.load(open(os.path.join(HERE, 'data.json'), encoding='utf-8'))
UPDIR, DOWNDIR, STORE = INI['UPDIR'], INI['DOWNDIR'], INI['STORE']
WAIT, RUN = float(INI['WAIT_SECONDS']), float(INI['RUN_SECONDS'])
LOCK = threading.Lock()
SESSIONS = {}
JOBS = {}
JOB_LOTS = {lot['id']: lot for lot in DATA['job_lots']}
FILE_SETS = {}
SCENARIOS = {s['id']: s for s in DATA['scenarios']}

WAITING, RUNNING, SUCCEEDED, STOPPED = 1, 2, 3, 5


def new_job(scenario_id, filename, files, request, created=None):
    job_id = max(JOBS, default=0) + 1
    folder = os.path.join(STORE, 'jobs', str(job_id))
    os.makedirs(folder, exist_ok=True)
    for path in files:
        shutil.copy(path, folder)
    JOBS[job_id] = {'id': job_id, 'scenario_id': scenario_id, 'input_filename': filename,
                    'created': created or time.time(), 'stopped': False, 'folder': folder,
                    'inputs': [os.path.basename(p) for p in files], 'request': request}
    return job_id


def status(job):
    if job['stopped']:
        return STOPPED
    age = time.time() - job['created']
    return WAITING if age < WAIT else RUNNING if age < WAIT + RUN else SUCCEEDED


def outputs(job, req):
    """The finished job's files, by the download flags: name -> bytes."""
    files = {}
    base = os.path.splitext(job['input_filename'] or 'job%d' % job['id'])[0]
    if req.get('job_output_flg'):
        for name in job['inputs']:
            data = open(os.path.join(job['folder'], name), 'rb').read()
            files['%s_result.txt' % os.path.splitext(name)[0]] = (
                'job %d: %s, %d bytes, sha1 %s\n' % (job['id'], name, len(data), hashlib.sha1(data).hexdigest())).encode()
        if not job['inputs']:
            files['%s_result.txt' % base] = ('job %d: no input\n' % job['id']).encode()
    if req.get('log_flg'):
        files['%s.log' % base] = ('job %d created %s, scenario %s, status %d\n' % (
            job['id'], time.strftime('%Y-%m-%d %H:%M:%SZ', time.gmtime(job['created'])), job['scenario_id'], status(job))).encode()
    if req.get('component_output_flg'):
        for ci in SCENARIOS[job['scenario_id']]['components']:
            files['%s_%s.txt' % (ci, base)] = ('component %s of job %d\n' % (ci, job['id'])).encode()
    return files


def zipped(files):
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, 'w') as z:
        for name, data in files.items():
            z.writestr(name, data)
    return buf.getvalue()


def under(root, rel):
    path = os.path.normpath(os.path.join(root, rel.replace('\\', '/')))
    return path if path.startswith(os.path.normpath(root) + os.sep) else None


def result(code, **kw):
    return dict(result_code=code, errors=[], **kw)


def login(req, user):
    found = [u for u in DATA['users'] if u['login_name'] == req.get('login_name')]
    if not found or found[0]['password'] != req.get('password'):
        return result('4007')
    token = uuid.uuid4().hex
    SESSIONS[token] = req['login_name']
    return result('0000', authenticity_token=token)


def job_stop(req, user):
    job = JOBS.get(req.get('job_id'))
    if job is None:
        return result('0011')
    if status(job) not in (WAITING, RUNNING):
        return result('0014')
    job['stopped'] = True
    return result('0000')


def job_state(req, user):
    if req.get('job_id') is not None:
        if req['job_id'] not in JOBS:
            return result('0011')
        jobs = [JOBS[req['job_id']]]
    else:
        jobs = sorted(JOBS.values(), key=lambda j: j['id'])
    return result('0000', jobs=[{
        'id': j['id'], 'created_at': time.strftime('%Y-%m-%d %H:%M:%SZ', time.gmtime(j['created'])),
        'input_filename': j['input_filename'], 'status': status(j), 'licence_busy': False} for j in jobs])


def scenario_of(req):
    if req.get('scenario_id') is not None:
        s = SCENARIOS.get(req['scenario_id'])
        return s, None if s else '0008'
    job_id = req.get('src_job_id', req.get('job_id'))
    if job_id is not None:
        job = JOBS.get(job_id)
        return (SCENARIOS[job['scenario_id']], None) if job else (None, '0011')
    return None, None


def mime_type_info(req, user):
    s, error = scenario_of(req)
    if error:
        return result(error)
    s = s or {'accept_input': False, 'objective_flg': False, 'mime_type': '', 'extensions': [], 'slots': []}
    slots = s['slots']
    return result('0000', accept_input=s['accept_input'], objective_flg=s['objective_flg'], mime_type=s['mime_type'],
                  extensions=s['extensions'],
                  component_instance_name_list=[x['component_instance_name'] for x in slots],
                  input_key_list=[x['input_key'] for x in slots], mime_type_list=[x['mime_type'] for x in slots],
                  objective_flg_list=[x['objective_flg'] for x in slots], extensions_list=[x['extensions'] for x in slots])


def file_set_register(req, user):
    answer = []
    for fs in req.get('input_file_sets') or []:
        paths = [under(UPDIR, f['input_file_path']) for f in fs.get('input_files') or []]
        if not all(p and os.path.isfile(p) for p in paths):
            return result('4002')
        set_id = max(FILE_SETS, default=0) + 1
        FILE_SETS[set_id] = {'mime_type': req.get('mime_type'), 'files': paths,
                             'top': [p for p, f in zip(paths, fs['input_files']) if f.get('top_assy') == 1]}
        answer.append({'temporary_file_set_id': fs.get('temporary_file_set_id'), 'id': set_id,
                       'embedded_code': hashlib.sha1(('%d' % set_id).encode()).hexdigest()[:8]})
    return result('0000', file_sets=answer)


def job_entry(req, user):
    s, error = scenario_of(req)
    if s is None:
        return result(error or '4001')
    if req.get('job_lot_id') is not None and req['job_lot_id'] not in JOB_LOTS:
        return result('4017')
    entries = []  # (filename, local files)
    if req.get('input_file_sets_list'):
        for row in req['input_file_sets_list']:
            sets = [FILE_SETS.get(x.get('file_set_id')) for x in row]
            if None in sets:
                return result('4002')
            files = [p for fs in sets for p in fs['files']]
            entries.append((os.path.basename((sets[0]['top'] or sets[0]['files'])[0]), files))
    elif req.get('file_server_id') is not None:
        if req['file_server_id'] not in DATA['file_servers']:
            return result('4019')
        entries = [(os.path.basename(f['input_file_path']), []) for f in req.get('input_files') or []]
    elif req.get('input_files'):
        paths = [under(UPDIR, f['input_file_path']) for f in req['input_files']]
        if not all(p and os.path.isfile(p) for p in paths):
            return result('4002')
        if req.get('file_type') == 1:
            tops = [p for p, f in zip(paths, req['input_files']) if f.get('top_assy') == 1] or paths
            entries = [(os.path.basename(tops[0]), paths)]
        else:
            entries = [(os.path.basename(p), [p]) for p in paths]
    if not entries:
        if s['accept_input']:
            return result('4207')
        entries = [(None, [])]
    ids = [new_job(s['id'], name, files, req) for name, files in entries]
    return result('0000', jobs=[{'id': i, 'unique_alias': 'job-%d' % i} for i in ids])


def job_lot_register(req, user):
    template = (req.get('job_lot_template') or {}).get('id')
    lot = req.get('job_lot') or {}
    if template not in [t['id'] for t in DATA['job_lot_templates']]:
        return result('4018')
    if any(x['name'] == lot.get('name') for x in JOB_LOTS.values()):
        return result('4109')
    if lot.get('unique_alias') and any(x.get('unique_alias') == lot['unique_alias'] for x in JOB_LOTS.values()):
        return result('4110')
    lot_id = max(JOB_LOTS, default=0) + 1
    alias = lot.get('unique_alias') or 'lot-%d' % lot_id
    JOB_LOTS[lot_id] = {'id': lot_id, 'name': lot.get('name'), 'unique_alias': alias, 'template_id': template,
                        'properties': req.get('job_lot_properties'), 'permissions': req.get('job_lot_permissions')}
    return result('0000', job_lot={'id': lot_id, 'unique_alias': alias})


def download_files(req):
    job = JOBS.get(req.get('job_id'))
    if job is None:
        return None, result('0011')
    st = status(job)
    if st in (WAITING, RUNNING):
        return None, result('0013')
    if st != SUCCEEDED:
        return None, result('4402')
    return job, None


def job_download(req, user):
    job, error = download_files(req)
    if error:
        return error
    folder = under(DOWNDIR, req.get('download_dir') or '')
    if not folder or not os.path.isdir(folder):
        return result('4410')
    for name, data in outputs(job, req).items():
        open(os.path.join(folder, name), 'wb').write(data)
    if SCENARIOS[job['scenario_id']]['zip_output']:
        # the files are left as they are; the batch zips the folder under this name
        return result('0000', zip_flg=True, zip_file_name='job_%d.zip' % job['id'])
    return result('0000', zip_flg=False)


def job_download_direct(req, user):
    job, error = download_files(req)
    if error:
        return error
    files = outputs(job, req)
    if len(files) == 1:
        return next(iter(files.items()))
    return 'job_%d.zip' % job['id'], zipped(files)


APIS = {f.__name__: f for f in (login, job_stop, job_state, mime_type_info, file_set_register, job_entry,
                                 job_lot_register, job_download, job_download_direct)}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        api = self.path.strip('/')
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('utf-8')
        print('%s POST /%s %s' % (time.strftime('%H:%M:%S'), api, '(login)' if api == 'login' else body), flush=True)
        with LOCK:
            if api not in APIS:
                return self.send_error(404)
            req = json.loads(body or '{}')
            token = self.headers.get('X-Elysium-K2-Authenticity')
            if api == 'login':
                answer = login(req, None)
            elif not token:
                answer = result('4008')
            elif token not in SESSIONS:
                answer = result('4006')
            else:
                answer = APIS[api](req, SESSIONS[token])
        if isinstance(answer, tuple):
            name, data = answer
            self.send_response(200)
            self.send_header('Content-Type', 'application/octet-stream')
            self.send_header('Content-Disposition', 'attachment; filename="%s"' % name)
        else:
            data = json.dumps(answer).encode('utf-8')
            print('  -> %s' % data.decode('utf-8'), flush=True)
            self.send_response(200)
            self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


def main():
    for d in (UPDIR, DOWNDIR, STORE):
        os.makedirs(d, exist_ok=True)
    for j in DATA['jobs']:
        new_job(j['scenario_id'], j['input_filename'], [], {}, time.time() - j.get('age_seconds', 0))
    server = ThreadingHTTPServer(('127.0.0.1', int(INI['PORT'])), Handler)
    print('job server stand-in on 127.0.0.1:%s' % INI['PORT'], flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
