-- The principal marshaller's schema: the top-level domains, the clients registered now and the
-- job (a client's Guid) of each domain, with the functions MarshallDatabase calls by name.

CREATE TABLE IF NOT EXISTS top_level_domains (
	name text PRIMARY KEY
);

-- The generic top-level domains and the country code ones.
INSERT INTO top_level_domains (name) VALUES
	('aero'), ('arpa'), ('asia'), ('biz'), ('cat'), ('com'), ('coop'), ('edu'), ('gov'), ('info'), ('int'), ('jobs'),
	('mil'), ('mobi'), ('museum'), ('name'), ('net'), ('org'), ('post'), ('pro'), ('tel'), ('travel'), ('ac'), ('ad'),
	('ae'), ('af'), ('ag'), ('ai'), ('al'), ('am'), ('ao'), ('aq'), ('ar'), ('as'), ('at'), ('au'),
	('aw'), ('ax'), ('az'), ('ba'), ('bb'), ('bd'), ('be'), ('bf'), ('bg'), ('bh'), ('bi'), ('bj'),
	('bm'), ('bn'), ('bo'), ('br'), ('bs'), ('bt'), ('bw'), ('by'), ('bz'), ('ca'), ('cc'), ('cd'),
	('cf'), ('cg'), ('ch'), ('ci'), ('ck'), ('cl'), ('cm'), ('cn'), ('co'), ('cr'), ('cu'), ('cv'),
	('cw'), ('cx'), ('cy'), ('cz'), ('de'), ('dj'), ('dk'), ('dm'), ('do'), ('dz'), ('ec'), ('ee'),
	('eg'), ('er'), ('es'), ('et'), ('eu'), ('fi'), ('fj'), ('fk'), ('fm'), ('fo'), ('fr'), ('ga'),
	('gd'), ('ge'), ('gf'), ('gg'), ('gh'), ('gi'), ('gl'), ('gm'), ('gn'), ('gp'), ('gq'), ('gr'),
	('gs'), ('gt'), ('gu'), ('gw'), ('gy'), ('hk'), ('hm'), ('hn'), ('hr'), ('ht'), ('hu'), ('id'),
	('ie'), ('il'), ('im'), ('in'), ('io'), ('iq'), ('ir'), ('is'), ('it'), ('je'), ('jm'), ('jo'),
	('jp'), ('ke'), ('kg'), ('kh'), ('ki'), ('km'), ('kn'), ('kp'), ('kr'), ('kw'), ('ky'), ('kz'),
	('la'), ('lb'), ('lc'), ('li'), ('lk'), ('lr'), ('ls'), ('lt'), ('lu'), ('lv'), ('ly'), ('ma'),
	('mc'), ('md'), ('me'), ('mg'), ('mh'), ('mk'), ('ml'), ('mm'), ('mn'), ('mo'), ('mp'), ('mq'),
	('mr'), ('ms'), ('mt'), ('mu'), ('mv'), ('mw'), ('mx'), ('my'), ('mz'), ('na'), ('nc'), ('ne'),
	('nf'), ('ng'), ('ni'), ('nl'), ('no'), ('np'), ('nr'), ('nu'), ('nz'), ('om'), ('pa'), ('pe'),
	('pf'), ('pg'), ('ph'), ('pk'), ('pl'), ('pm'), ('pn'), ('pr'), ('ps'), ('pt'), ('pw'), ('py'),
	('qa'), ('re'), ('ro'), ('rs'), ('ru'), ('rw'), ('sa'), ('sb'), ('sc'), ('sd'), ('se'), ('sg'),
	('sh'), ('si'), ('sk'), ('sl'), ('sm'), ('sn'), ('so'), ('sr'), ('ss'), ('st'), ('su'), ('sv'),
	('sx'), ('sy'), ('sz'), ('tc'), ('td'), ('tf'), ('tg'), ('th'), ('tj'), ('tk'), ('tl'), ('tm'),
	('tn'), ('to'), ('tr'), ('tt'), ('tv'), ('tw'), ('tz'), ('ua'), ('ug'), ('uk'), ('us'), ('uy'),
	('uz'), ('va'), ('vc'), ('ve'), ('vg'), ('vi'), ('vn'), ('vu'), ('wf'), ('ws'), ('ye'), ('yt'),
	('za'), ('zm'), ('zw')
ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS registered_guids (
	guid uuid PRIMARY KEY,
	registration serial
);

CREATE TABLE IF NOT EXISTS domain_jobs (
	domain text PRIMARY KEY,
	guid uuid NOT NULL
);

CREATE OR REPLACE FUNCTION RetrieveTopLevelDomains() RETURNS TABLE (name text) AS $$
	SELECT t.name FROM top_level_domains t
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION ClearGuidRegistry() RETURNS void AS $$
	DELETE FROM registered_guids
$$ LANGUAGE sql;

-- A client that connects again keeps its place.
CREATE OR REPLACE FUNCTION RegisterGuid(guid uuid) RETURNS void AS $$
	INSERT INTO registered_guids (guid) VALUES ($1) ON CONFLICT DO NOTHING
$$ LANGUAGE sql;

-- Gives the domain to the registered client with the fewest domains, the earliest registered of
-- those, and returns that client's Guid; no row when no client is registered.
CREATE OR REPLACE FUNCTION AssignGuidToDomain(domain text) RETURNS TABLE (guid text) AS $$
	INSERT INTO domain_jobs (domain, guid)
	SELECT $1, g.guid FROM registered_guids g
	ORDER BY (SELECT count(*) FROM domain_jobs j WHERE j.guid = g.guid), g.registration
	LIMIT 1
	ON CONFLICT ON CONSTRAINT domain_jobs_pkey DO UPDATE SET guid = EXCLUDED.guid
	RETURNING domain_jobs.guid::text
$$ LANGUAGE sql;

-- The domain's job while its client is registered; no row otherwise.
CREATE OR REPLACE FUNCTION RetrieveGuidByDomain(domain text) RETURNS TABLE (guid text) AS $$
	SELECT j.guid::text FROM domain_jobs j JOIN registered_guids g ON g.guid = j.guid WHERE j.domain = $1
$$ LANGUAGE sql;
